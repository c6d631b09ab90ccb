/*
 * Converts line events. It builds the standard notification and then replaces its message with the
 * localized text for a fixed resource key, formatted with the event's line ID.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal abstract class LineBaseConverter<TSource> : BaseAnalyticsEventConverter<TSource>
        where TSource : LineEvent
    {
        private readonly string _resourceId;

        protected LineBaseConverter(string resourceId, IStringLocalizer localizer) : base(localizer)
        {
            _resourceId = resourceId;
        }

        protected override async Task<NotificationEvent> ConvertOverride(string providerId, TSource evnt,
            CancellationToken token)
        {
            var res = await CreateEvent(providerId, evnt);
            res.Message = Localizer[_resourceId, evnt.LineID];
            return res;
        }
    }
}
