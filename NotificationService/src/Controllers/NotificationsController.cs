/*
 * Serves authorized JSON endpoints to list, inspect, create and delete links between providers and
 * consumers, and passes each one to IEventBusService. Each action runs inside try/catch. Any
 * exception, including the action's own argument checks, becomes a 400 response with an
 * ErrorResponse body. Link and Unlink call Rebuild only after the change succeeds, so the bus
 * picks up the new set of links. Routes follow api/Notifications/{Action}.
 */
using NotificationService.Core.Configuration;
using NotificationService.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NotificationService.Controllers
{
    [ApiController]
    [Route("api/[Controller]/[Action]")]
    public class NotificationsController : Controller
    {
        /// <summary>
        /// The link store that every action reads from or writes to.
        /// </summary>
        private readonly IEventBusService _eventBus;

        public NotificationsController(IEventBusService eventBusService)
        {
            _eventBus = eventBusService;
        }

        /// <summary>
        /// Returns every link unfiltered, serialized as JSON.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult<List<Link>>> GetLinks()
        {
            try
            {
                IReadOnlyList<Link> response = await _eventBus.GetLinks();
                return Json(response);
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult<LinkDetail>> GetLinkDetail(string id)
        {
            try
            {
                // Null and empty ids both raise ArgumentNullException, which the catch below turns
                // into a 400 response.
                if (string.IsNullOrEmpty(id))
                {
                    throw new ArgumentNullException(nameof(id));
                }

                var response = await _eventBus.GetLinkDetail(id);
                return Json(response);
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        [HttpPost]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult<string>> Link([FromBody] LinkRequest request)
        {
            try
            {
                if (request == null)
                {
                    throw new ArgumentNullException(nameof(request));
                }

                // ConfigureAwait(false) lets the rest of the action resume without the captured
                // context. The id that Add returns is what the client gets back.
                var response = await _eventBus.Add(request.ProviderDescriptor, request.ProviderId, request.ConsumerDescriptor, request.ConsumerId).ConfigureAwait(false);
                // Rebuild is reached only after Add succeeds. If Add throws, the catch returns 400
                // and the bus is left as it was.
                _eventBus.Rebuild();
                return Json(response);
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        [HttpPost]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult> Unlink([FromBody] UnlinkRequest request)
        {
            try
            {
                if (request == null)
                {
                    throw new ArgumentNullException(nameof(request));
                }

                // Removes the link by its id alone, and Rebuild follows only when the removal
                // succeeds.
                await _eventBus.Remove(request.LinkId);
                _eventBus.Rebuild();
                // A successful unlink returns an empty 200 with no body.
                return Ok();
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult> GetLinksByConsumer(string descriptor, string id)
        {
            try
            {
                // Both descriptor and id are required, and the first one found missing is named in
                // the error.
                if (string.IsNullOrEmpty(descriptor))
                {
                    throw new ArgumentNullException(nameof(descriptor));
                }

                if (string.IsNullOrEmpty(id))
                {
                    throw new ArgumentNullException(nameof(id));
                }

                // Returns the consumer's links together with names, not the bare links from
                // GetLinksByConsumerId.
                var response = await _eventBus.GetLinksByConsumerIdWithNames(descriptor, id);
                return Json(response);
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult> GetLinksByProvider(string descriptor, string id)
        {
            try
            {
                if (string.IsNullOrEmpty(descriptor))
                {
                    throw new ArgumentNullException(nameof(descriptor));
                }

                if (string.IsNullOrEmpty(id))
                {
                    throw new ArgumentNullException(nameof(id));
                }
                
                // Returns the provider's links together with names. ProvidersController.Remove
                // uses the bare GetLinksByProviderId instead.
                var response = await _eventBus.GetLinksByProviderIdWithNames(descriptor, id);
                return Json(response);
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
    }
}
