/*
 * Combines provider and consumer status lists into the single object that GetStatuses returns.
 */
using NotificationService.Core.Models;
using System.Collections.Generic;

namespace NotificationService.Controllers
{
    public class StatusResponse
    {
        public IReadOnlyList<ProviderStatusModel> Providers { get; set; }

        public IReadOnlyList<ConsumerStatusModel> Consumers { get; set; }
    }
}
