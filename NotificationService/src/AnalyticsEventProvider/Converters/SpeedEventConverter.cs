/*
 * Base for speed event converters. It runs the common conversion and then overwrites the message
 * with the same resource text, formatted with the event's speed.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal abstract class SpeedEventConverter<T> : AbnormalEventConverter<T>
        where T : SpeedEvent
    {
        protected SpeedEventConverter(string resourceId, IStringLocalizer localizer) : base(resourceId, localizer)
        {
        }

        protected override async Task<NotificationEvent> ConvertOverride(string providerId, T target,
            CancellationToken token)
        {
            // The base call already sets Message from the key with no arguments. That value is
            // replaced right after, so only the speed-formatted text remains.
            var res = await base.ConvertOverride(providerId, target, token);
            res.Message = Localizer[_resourceId, target.Speed];
            return res;
        }
    }
}
