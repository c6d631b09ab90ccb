/*
 * Per-event check: Approve takes one analytics event and answers yes or no.
 */
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Filters
{
    public interface ICustomFilter
    {
       bool Approve(AnalyticsEvent value);
    }
}
