/*
 * Approves face identification events that share at least one group name with the configured
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetVideo.Analytics.SDK;
using NotificationService.AnalyticsEventProvider.Models;

namespace NotificationService.AnalyticsEventProvider.Filters
{
    public class FaceIdentifierByGroupsFilter : CustomFilterBase<FaceIdentifiedEvent>
    {
        public FaceIdentifierByGroupsFilter(FaceIdentifiedByGroupFilterModel model) : base(model)
        {
            // Names that differ only in case collapse to one entry in this set.
            Groups = new HashSet<string>(model.PersonesGroups, StringComparer.OrdinalIgnoreCase);
        }

        public HashSet<string> Groups { get; set; }

        protected override bool ApproveOverride(FaceIdentifiedEvent value)
        {
            // Intersect compares the event's groups against this set, and Any approves as soon as
            // one common name is found.
            return value.Groups.Intersect(Groups).Any();
        }
    }
}
