/*
 * Binds FaceNotIdentifiedEvent to CommonEventConverter, passing the name "FaceNotIdentified" and
 * the localizer; the base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class FaceNotIdentifiedEventConverter : CommonEventConverter<FaceNotIdentifiedEvent>
    {
        public FaceNotIdentifiedEventConverter(IStringLocalizer localizer)
            : base("FaceNotIdentified", localizer)
        {
        }
    }
}
