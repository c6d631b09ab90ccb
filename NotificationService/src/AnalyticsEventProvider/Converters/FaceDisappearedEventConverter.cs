/*
 * Binds FaceDisappearedEvent to CommonEventConverter, passing the name "FaceDisappeared" and the
 * localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class FaceDisappearedEventConverter : CommonEventConverter<FaceDisappearedEvent>
    {
        public FaceDisappearedEventConverter(IStringLocalizer localizer)
            : base("FaceDisappeared", localizer)
        {
        }
    }
}
