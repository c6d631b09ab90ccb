/*
 * Converter contract from an AnalyticsEvent subtype to NotificationEvent, adding SourceType; the
 * in modifier makes it contravariant in TSource.
 */
using System;
using NotificationService.Core;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal interface IAnalyticsEventConverter<in TSource>
        : IEventsConverter<TSource, NotificationEvent>
        where TSource : AnalyticsEvent
    {
        Type SourceType { get; }
    }
}
