/*
 * Binds HumanInDangerEvent to CommonEventConverter, passing the name "HumanInDanger" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class HumanInDangerEventConverter : CommonEventConverter<HumanInDangerEvent>
    {
        public HumanInDangerEventConverter(IStringLocalizer localizer)
            : base("HumanInDanger", localizer)
        {
        }
    }
}
