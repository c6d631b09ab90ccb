/*
 * Sends each analytics event to the converter registered for its runtime type. Events with no
 * registered converter go to a fallback converter for unknown events. Converters are gathered
 * once, at construction, into a dictionary keyed by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NetVideo.Analytics.SDK;
using NotificationService.Core;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class AnalyticsConverters : IEventsConverter<AnalyticsEvent, INotificationsEvent>
    {
        private readonly Dictionary<Type, IAnalyticsEventConverter<AnalyticsEvent>> _dict;
        private readonly IAnalyticsEventConverter<AnalyticsEvent> _defaultConverter = new UnknownEventConverter();

        public AnalyticsConverters(Func<IEnumerable<IAnalyticsEventConverter<AnalyticsEvent>>> getConverters)
        {
            if (getConverters == null)
            {
                throw new ArgumentNullException(nameof(getConverters));
            }

            // ToDictionary throws if two converters report the same SourceType, so each event type
            // can have only one converter.
            _dict = getConverters().ToDictionary(p => p.SourceType);
        }

        public async Task<INotificationsEvent> Convert(string providerId, AnalyticsEvent target,
            CancellationToken token)
        {
            // Lookup uses the exact runtime type, so an event whose type derives from a registered
            // type goes to the default converter.
            if (_dict.TryGetValue(target.GetType(), out var convert))
            {
                return await convert.Convert(providerId, target, token);
            }
            return await _defaultConverter.Convert(providerId, target, token);
        }
    }
}
