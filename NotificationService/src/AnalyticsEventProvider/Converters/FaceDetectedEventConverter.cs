/*
 * Turns a face-detected event into a notification whose message is the localized "FaceDetected"
 * text, optionally followed by a bracketed summary of estimated gender, age and emotion.
 * GetFriendlyNameKey maps the emotion value to the resource key used in that summary.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class FaceDetectedEventConverter : BaseAnalyticsEventConverter<FaceDetectedEvent>
    {
        public FaceDetectedEventConverter(IStringLocalizer localizer)
            : base(localizer)
        {
        }

        protected override async Task<NotificationEvent> ConvertOverride(string providerId, FaceDetectedEvent fde,
            CancellationToken token)

        {
            var result = await CreateEvent(providerId, fde);
            result.Message = Localizer["FaceDetected"];

            // Without an estimation the message is just the base text.
            if (fde.Estimation != null)
            {
                var estimation = fde.Estimation;
                var gender = Localizer[estimation.Gender.ToString()];
                var emotion = Localizer[GetFriendlyNameKey(estimation.Emotion)];
                // Age is rounded to a whole number with the default to-even rounding, so 31.6
                // becomes 32 and 24.5 becomes 24.
                var estimationText = Localizer["FaceDetectedEstimation", gender, Math.Round((double)estimation.Age), emotion];
                result.Message += " - (" + estimationText + ")";
            }

            return result;
        }

        private static string GetFriendlyNameKey(Emotion e)
        {
            switch (e)
            {
                case Emotion.Neutral:
                    return "EmotionNeutral";

                case Emotion.Happy:
                    return "EmotionHappy";

                case Emotion.Angry:
                    return "EmotionAngry";

                case Emotion.Sad:
                    return "EmotionSad";

                case Emotion.Surprise:
                    return "EmotionSurprise";

                case Emotion.Unknown:
                    return "EmotionUnknown";

                // Values outside the listed cases also map to EmotionUnknown, so every emotion
                // resolves to one of six keys.
                default:
                    return "EmotionUnknown";
            }
        }
    }
}
