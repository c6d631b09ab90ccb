/*
 * Binds LoudSoundDetectedEvent to CommonEventConverter, passing the name "LoudSoundDetected" and
 * the localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class LoudSoundDetectedEventConverter : CommonEventConverter<LoudSoundDetectedEvent>
    {
        public LoudSoundDetectedEventConverter(IStringLocalizer localizer) : base("LoudSoundDetected", localizer)
        {
        }
    }
}
