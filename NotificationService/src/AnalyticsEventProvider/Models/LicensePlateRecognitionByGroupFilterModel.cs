/*
 * Filter condition carrying car group strings, an empty list until set, with the shared attribute
 * names.
 */
using System.Collections.Generic;

namespace NotificationService.AnalyticsEventProvider.Models
{
    [EventType("LicensePlateRecognitionByGroup", "LicensePlateRecognition")]
    public class LicensePlateRecognitionByGroupFilterModel : FilterModelBase
    {
        public List<string> CarsGroups { get; set; } = new List<string>();
    }
}
