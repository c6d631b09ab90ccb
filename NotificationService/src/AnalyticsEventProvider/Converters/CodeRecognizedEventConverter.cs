/*
 * Converts code recognition events, replacing the default message with localized text chosen by
 * whether the code was read.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class CodeRecognizedEventConverter : BaseAnalyticsEventConverter<CodeRecognizedEvent>
    {
        public CodeRecognizedEventConverter(IStringLocalizer localizer) : base(localizer)
        {
        }

        protected override async Task<NotificationEvent> ConvertOverride(string providerId, CodeRecognizedEvent evnt,
            CancellationToken token)
        {
            var res = await CreateEvent(providerId, evnt).ConfigureAwait(false);
            // A recognized event gives the "CodeRecognized" text, a colon and the read text. An
            // unrecognized event gives only the "CodeUnrecognized" text.
            res.Message = evnt.IsRecognized
                ? $"{Localizer["CodeRecognized"]}: {evnt.Text}"
                : Localizer["CodeUnrecognized"];
            return res;
        }
    }
}
