/*
 * Base for event filters. It casts the event to the handled type, runs the subclass's match test
 * and inverts the answer when the model marks the filter as excluding.
 */
namespace NotificationService.AnalyticsEventProvider.Filters
{
    using NetVideo.Analytics.SDK;
    using NotificationService.AnalyticsEventProvider.Models;

    public abstract class CustomFilterBase<T> : ICustomFilter where T : AnalyticsEvent
    {
        public bool Exclude { get; }

        protected CustomFilterBase(FilterModelBase model)
        {
            Exclude = model.Exclude;
        }

        public bool Approve(AnalyticsEvent value)
        {
            // XOR with Exclude works like this: a match with Exclude false approves, a match with
            // Exclude true rejects, and no match with Exclude true approves. Casting a wrong event
            // type throws.
            return ApproveOverride((T) value) ^ Exclude;
        }

        protected abstract bool ApproveOverride(T value);
    }
}
