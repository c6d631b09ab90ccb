/*
 * Runs as a hosted service, exposes the active message bus and reports provider and consumer
 * statuses on request.
 */
using Microsoft.Extensions.Hosting;
using NotificationService.Core;
using NotificationService.Core.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NotificationService
{
    public interface INotificationServiceWorker : IHostedService
    {
        /// <summary>
        /// The nullable return type allows for no active message bus.
        /// </summary>
        Task<IMessageBus?> GetActiveMessageBus(CancellationToken token);
        Task<IReadOnlyList<ProviderStatusModel>> GetProvidersStatuses(CancellationToken token);
        Task<IReadOnlyList<ConsumerStatusModel>> GetConsumersStatuses(CancellationToken token);
    }
}
