/*
 * Filter condition carrying plate number strings, an empty list until set, with the shared
 * attribute names.
 */
using System.Collections.Generic;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [EventType("LicensePlateRecognitionByNumber", "LicensePlateRecognition")]
    public class LicensePlateRecognitionByNumberFilterModel : FilterModelBase
    {
        public List<string> Numbers { get; set; } = new List<string>();
    }
}
