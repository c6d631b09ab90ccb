/*
 * Contract for a component tied to one analytics endpoint: it reports that endpoint and its
 * status, exposes analytics events as a dataflow source block for consumers to link to, and can be
 * linked to a source provider under given conditions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;
using NotificationService.Core;
using NotificationService.Core.Models;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider
{
    public interface IEndPointProvider : IAsyncProcessor, IDisposable
    {
        void LinkToAnalyticsProvider(SourceProvider sourceProvider,
            IEnumerable<LinkConditionItem> conditionItems);

        EndPoint EndPoint { get; }

        ComponentStatus Status { get; }

        ISourceBlock<AnalyticsEvent> SourceBlock { get; }
    }
}
