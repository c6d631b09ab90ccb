/*
 * Approves face identification events whose person ID is in the configured set.
 */
using System;
using System.Collections.Generic;
using NetVideo.Analytics.SDK;
using NotificationService.AnalyticsEventProvider.Models;

namespace NotificationService.AnalyticsEventProvider.Filters
{
    public class FaceIdentifierByPersonFilter : CustomFilterBase<FaceIdentifiedEvent>
    {
        public FaceIdentifierByPersonFilter(FaceIdentifiedByPersonFilterModel model) : base(model)
        {
            // Contains uses this set's case-insensitive comparer, so an event ID "ab12" matches a
            // configured "AB12".
            Persones = new HashSet<string>(model.Persones, StringComparer.OrdinalIgnoreCase);
        }

        public HashSet<string> Persones { get; set; }

        protected override bool ApproveOverride(FaceIdentifiedEvent value)
        {
            return Persones.Contains(value.PersonID);
        }
    }
}
