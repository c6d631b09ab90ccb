/*
 * Binds IntrusionExitedEvent to IntrusionBaseConverter, passing the name "IntrusionExited" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class IntrusionExitedConverter : IntrusionBaseConverter<IntrusionExitedEvent>
    {
        public IntrusionExitedConverter(IStringLocalizer localizer)
            : base("IntrusionExited", localizer)
        {
        }
    }
}
