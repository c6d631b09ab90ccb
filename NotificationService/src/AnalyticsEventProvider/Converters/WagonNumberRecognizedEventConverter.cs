/*
 * Turns a wagon number event into a notification whose message depends on the recognition state.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class WagonNumberRecognizedEventConverter : BaseAnalyticsEventConverter<WagonNumberRecognizedEvent>
    {
        public WagonNumberRecognizedEventConverter(EndPoint endPoint, IMemoryCache cache, IStringLocalizer localizer)
            : base(localizer)
        {
        }

        protected override async Task<NotificationEvent> ConvertOverride(string providerId,
            WagonNumberRecognizedEvent evnt, CancellationToken token)
        {
            var result = await CreateEvent(providerId, evnt).ConfigureAwait(false);

            // Recognized gives the localized label, a colon and the number, e.g. label then ":
            // 12345678"; Unrecognized gives only a localized text; any other state leaves the
            // message as CreateEvent set it.
            switch (evnt.State)
            {
                case NumberRecognitionState.Recognized:
                    result.Message = $"{Localizer["WagonNumberRecognized"]}: {evnt.Number}";
                    break;

                case NumberRecognitionState.Unrecognized:
                    result.Message = Localizer["WagonNumberUnrecognized"];
                    break;

                default:
                    break;
            }

            return result;
        }
    }
}
