/*
 * Converter for events whose message is one localized string. It builds the standard notification
 * and sets Message to the text for the resource key its subclass passes in, with no format
 * arguments.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal abstract class CommonEventConverter<T> : BaseAnalyticsEventConverter<T>
        where T : AnalyticsEvent
    {
        /// <summary>
        /// Protected so that subclasses such as the speed converter can reuse the key with their
        /// own format arguments.
        /// </summary>
        protected readonly string _resourceId;

        public CommonEventConverter(string resourceId, IStringLocalizer localizer) : base(localizer)
        {
            _resourceId = resourceId;
        }

        protected override async Task<NotificationEvent> ConvertOverride(string providerId, T target,
            CancellationToken token)
        {
            var res = await CreateEvent(providerId, target);
            res.Message = Localizer[_resourceId];
            return res;
        }
    }
}
