/*
 * Binds IntrusionEnteredEvent to IntrusionBaseConverter, passing the name "IntrusionEntered" and
 * the localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class IntrusionEnteredConverter : IntrusionBaseConverter<IntrusionEnteredEvent>
    {
        public IntrusionEnteredConverter(IStringLocalizer localizer)
            : base("IntrusionEntered", localizer)
        {
        }
    }
}
