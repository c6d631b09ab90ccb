/*
 * Binds HumanAppearedEvent to CommonEventConverter, passing the name "HumanAppeared" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class HumanAppearedConverter : CommonEventConverter<HumanAppearedEvent>
    {
        public HumanAppearedConverter(IStringLocalizer localizer)
            : base("HumanAppeared", localizer)
        {
        }
    }
}
