/*
 * Approves license plate events whose groups overlap the configured groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetVideo.Analytics.SDK;
using NotificationService.AnalyticsEventProvider.Models;

namespace NotificationService.AnalyticsEventProvider.Filters
{
    public class LicensePlateRecognitionByGroupFilter : CustomFilterBase<LicensePlateRecognitionEvent>
    {
        public LicensePlateRecognitionByGroupFilter(LicensePlateRecognitionByGroupFilterModel model) : base(model)
        {
            Groups = new HashSet<string>(model.CarsGroups, StringComparer.OrdinalIgnoreCase);
        }

        public HashSet<string> Groups { get; set; }

        protected override bool ApproveOverride(LicensePlateRecognitionEvent value)
        {
            // An event with null Groups approves before Exclude is applied. Otherwise at least one
            // shared name is needed; for example, configured {"Staff"} and event
            // {"Staff","Guests"} approves.
            return value.Groups == null || Groups.Intersect(value.Groups).Any();
        }
    }
}
