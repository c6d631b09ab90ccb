/*
 * Binds LossOfVideoEvent to AbnormalEventConverter with the name "LossOfVideo" and the localizer;
 * the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class LossOfVideoEventConverter : AbnormalEventConverter<LossOfVideoEvent>
    {
        public LossOfVideoEventConverter(IStringLocalizer localizer) : base("LossOfVideo", localizer)
        {
        }
    }
}
