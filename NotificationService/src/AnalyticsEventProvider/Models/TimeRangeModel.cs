/*
 * Optional begin and end as TimeSpan values; either bound may be null.
 */
using System;

namespace NotificationService.AnalyticsEventProvider.Models
{
    public class TimeRangeModel
    {
        public TimeSpan? Begin { get; set; }
        public TimeSpan? End { get; set; }
    }
}
