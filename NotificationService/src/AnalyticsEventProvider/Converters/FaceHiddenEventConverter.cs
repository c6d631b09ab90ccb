/*
 * Binds FaceHiddenEvent to CommonEventConverter, passing the name "FaceHidden" and the localizer;
 * the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class FaceHiddenEventConverter : CommonEventConverter<FaceHiddenEvent>
    {
        public FaceHiddenEventConverter(IStringLocalizer localizer)
            : base("FaceHidden", localizer)
        {
        }
    }
}
