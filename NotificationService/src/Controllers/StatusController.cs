/*
 * Reports the current state of providers and consumers as one JSON object, reading both lists from
 * the hosted notification worker.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using NotificationService.Core.Models;
using NotificationService.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NotificationService.Controllers
{
    [ApiController]
    [Route("api/[Controller]/[Action]")]
    public class StatusController : Controller
    {
        private readonly ILogger<StatusController> _logger;
        private readonly INotificationServiceWorker _worker;

        public StatusController(INotificationServiceWorker worker, ILogger<StatusController> logger)
        {
            _worker = worker;
            _logger = logger;
        }

        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        [ProducesErrorResponseType(typeof(ErrorResponse))]
        public async Task<ActionResult> GetStatuses(CancellationToken token)
        {
            // The two lists are awaited one after the other with the same token. No catch turns
            // failures into an ErrorResponse here, so an exception propagates out of the action.
            var response = new StatusResponse { Providers = await GetProvidersStatuses(token), Consumers = await GetConsumersStatuses(token) };
            return Json(response);
        }

        /// <summary>
        /// Only forwards to the worker, which owns the consumer status data.
        /// </summary>
        private async Task<IReadOnlyList<ConsumerStatusModel>> GetConsumersStatuses(CancellationToken token)
        {
            return await _worker.GetConsumersStatuses(token);
        }

        private async Task<IReadOnlyList<ProviderStatusModel>> GetProvidersStatuses(CancellationToken token)
        {
            return await _worker.GetProvidersStatuses(token);
        }
    }
}
