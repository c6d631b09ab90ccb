/*
 * Turns face-appeared events into notifications whose message is the localized "FaceAppeared"
 * text, with no format arguments.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class FaceAppearedConverter : CommonEventConverter<FaceAppearedEvent>
    {
        public FaceAppearedConverter(IStringLocalizer localizer) : base("FaceAppeared", localizer)
        {
        }
    }
}
