/*
 * Approves license plate events whose number is in the configured set.
 */
using System;
using System.Collections.Generic;
using NetVideo.Analytics.SDK;
using NotificationService.AnalyticsEventProvider.Models;

namespace NotificationService.AnalyticsEventProvider.Filters
{
    public class LicensePlateRecognitionByNumberFilter : CustomFilterBase<LicensePlateRecognitionEvent>
    {
        public LicensePlateRecognitionByNumberFilter(LicensePlateRecognitionByNumberFilterModel model) : base(model)
        {
            // Plate numbers are compared case-insensitively, so an event number "ab123" matches a
            // configured "AB123".
            Cars = new HashSet<string>(model.Numbers, StringComparer.OrdinalIgnoreCase);
        }

        public HashSet<string> Cars { get; set; }

        protected override bool ApproveOverride(LicensePlateRecognitionEvent value)
        {
            return Cars.Contains(value.Number);
        }
    }
}
