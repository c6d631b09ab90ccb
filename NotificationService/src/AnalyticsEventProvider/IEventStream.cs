/*
 * RunAsync drives the stream under a cancellation token, while NewEvent delivers each analytics
 * event and BadEvent delivers exceptions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider
{
    public interface IEventStream
    {
        Task RunAsync(CancellationToken cancellationToken);

        event EventHandler<AnalyticsEvent> NewEvent;
        event EventHandler<Exception> BadEvent;
    }
}
