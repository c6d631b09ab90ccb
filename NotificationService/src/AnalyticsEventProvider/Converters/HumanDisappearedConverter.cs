/*
 * Binds HumanDisappearedEvent to CommonEventConverter, passing the name "HumanDisappeared" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class HumanDisappearedConverter : CommonEventConverter<HumanDisappearedEvent>
    {
        public HumanDisappearedConverter(IStringLocalizer localizer) 
            : base("HumanDisappeared", localizer)
        {
        }
    }
}
