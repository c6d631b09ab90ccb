/*
 * Exposes authorized HTTP endpoints that list, read, create, update, remove and rename consumer
 * configurations, and that run a query through a consumer's explorer. Each action looks up a
 * configurator or explorer from IConsumersService by its descriptor string and works through it.
 * The actions that change configurations then call IEventBusService.Rebuild so the bus reflects
 * the new state. Every action catches all exceptions and returns a 400 carrying an ErrorResponse,
 * except Explore, which answers an incorrect Telegram token with a plain false.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Exceptions;
using NotificationService.TelegramConsumer;
using NotificationService.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace NotificationService.Controllers
{
    [ApiController]
    [Route("api/[Controller]/[Action]")]
    public sealed class ConsumersController : Controller
    {
        private readonly IConsumersService _consumersService;
        /// <summary>
        /// Event bus whose links point at consumers; it is rebuilt after each change and loses a
        /// consumer's links when that consumer is removed.
        /// </summary>
        private readonly IEventBusService _busService;
        private readonly ILogger _logger;

        public ConsumersController(IConsumersService consumersService, IEventBusService busService, ILogger<ConsumersController> logger)
        {
            _consumersService = consumersService;
            _busService = busService;
            _logger = logger;
        }

        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        public ActionResult<string[]> GetConsumersTypes()
        {
            try
            {
                // ToArray enumerates the descriptors inside the try, so a failure there becomes a
                // 400; a lazy sequence would only be enumerated later, when the JsonResult is
                // written.
                var result = _consumersService.GetConsumersDescriptors().ToArray();
                return Json(result);
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
        
        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult<ConsumerDescriptionResponse[]>> GetAllConsumers()
        {
            try
            {
                var result = new List<ConsumerDescriptionResponse>();

                // Flattens every configurator's settings into one list, each entry tagged with its
                // descriptor: two descriptors holding three settings and one setting yield four
                // entries. Configurators are read one after another, and a failure in any of them
                // discards the partial list and returns 400.
                var descriptors = _consumersService.GetConsumersDescriptors();
                foreach (var descriptor in descriptors)
                {
                    var configurator = _consumersService.GetConfigurator(descriptor);
                    var configurations = await configurator.GetSettings();
                    foreach (var configuration in configurations)
                    {
                        var description = new ConsumerDescriptionResponse
                        {
                            Descriptor = descriptor,
                            Id = configuration.Id,
                            Name = configuration.Name
                        };

                        result.Add(description);
                    }
                }
                return Json(result);
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
        
        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult<ConsumerConfigurationModel[]>> GetSettings(string descriptor)
        {
            try
            {
                // An empty or missing descriptor is thrown as ArgumentNullException so the shared
                // catch reports it as a 400.
                if (string.IsNullOrEmpty(descriptor))
                {
                    throw new ArgumentNullException(nameof(descriptor));
                }

                var configurator = _consumersService.GetConfigurator(descriptor);
                var result = await configurator.GetSettings();
                return Json(result);
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
        
        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult<ConsumerConfigurationModel>> GetSetting(string descriptor, string id)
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
                
                var configurator = _consumersService.GetConfigurator(descriptor);
                var result = await configurator.GetSetting(id);
                return Json(result);
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
        
        [HttpPost]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult<string>> Add([FromBody] AddConsumerRequest request)
        {
            try
            {
                if (request == null)
                {
                    throw new ArgumentNullException(nameof(request));
                }

                // The descriptor picks the configurator, which also supplies the concrete settings
                // type that the raw request.Settings JSON is deserialized into.
                var configurator = _consumersService.GetConfigurator(request.Descriptor);
                var type = configurator.GetSettingsType();

                // No Id is set here; the value returned to the caller is whatever configurator.Add
                // produces.
                var configuration = new ConsumerConfigurationModel
                {
                    Name = request.Name,
                    TimeInterval = request.TimeInterval,
                    MaxSizeAttachment = request.MaxSizeAttachment,
                    Settings = JsonHelper.ToObject(request.Settings, type)
                };

                var result = await configurator.Add(configuration);
                
                // Rebuild runs only after the configuration has been stored; if Add throws, the
                // bus is left as it was.
                _busService.Rebuild();
                
                return Json(result);
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
        
        [HttpPost]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult> Update([FromBody] UpdateConsumerRequest request)
        {
            try
            {
                if (request == null)
                {
                    throw new ArgumentNullException(nameof(request));
                }
                
                var configurator = _consumersService.GetConfigurator(request.Descriptor);
                var type = configurator.GetSettingsType();

                // Replaces the configuration named by request.Id with a fully rebuilt model, and
                // deserializes its settings into the configurator's type as Add does.
                var configuration = new ConsumerConfigurationModel
                {
                    Id = request.Id,
                    Name = request.Name,
                    TimeInterval = request.TimeInterval,
                    MaxSizeAttachment = request.MaxSizeAttachment,
                    Settings = JsonHelper.ToObject(request.Settings, type)
                };

                await configurator.UpdateAsync(configuration);
                
                _busService.Rebuild();
                
                return Ok();

            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
        
        [HttpPost]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult> Remove([FromBody] RemoveConsumerRequest request)
        {
            try
            {
                if (request == null)
                {
                    throw new ArgumentNullException(nameof(request));
                }
                
                var configurator = _consumersService.GetConfigurator(request.Descriptor);
                // The consumer is removed before its links. If that removal fails, nothing else
                // changes. If a link removal fails part way, the consumer and the earlier links
                // are already gone, the later links remain and Rebuild is skipped.
                await configurator.Remove(request.Id);

                // Links are looked up by both descriptor and consumer id, so only links to this
                // exact consumer are deleted.
                var links = await _busService.GetLinksByConsumerId(request.Descriptor, request.Id);
                foreach (var link in links)
                {
                    await _busService.Remove(link.Id);
                }

                _busService.Rebuild();

                return Ok();
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
        
        [HttpPost]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult> Rename([FromBody] RenameRequestModel request)
        {
            try
            {
                // A missing body makes request.Descriptor throw a NullReferenceException, which
                // the catch also turns into a 400.
                var configurator = _consumersService.GetConfigurator(request.Descriptor);
                await configurator.Rename(request.Id, request.Name);

                _busService.Rebuild();

                return Ok();
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
        
        /// <summary>
        /// The request has no binding attribute; under ApiController a complex parameter is bound
        /// from the body, and the CancellationToken follows the request's abort signal, so a
        /// dropped connection can cancel the query.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult> Explore(ExploreRequestModel request, CancellationToken token)
        {
            try
            {
                if (request == null)
                {
                    throw new ArgumentNullException(nameof(request));
                }

                // An empty descriptor returns its own message directly rather than going through
                // an exception.
                if (string.IsNullOrEmpty(request.Descriptor))
                {
                    return BadRequest(ErrorResponse.Create("The descriptor is not specified "));
                }
                
                var explorer = _consumersService.GetExplorer(request.Descriptor);
                // The explorer gives the type its query must have, and request.Query is
                // deserialized into it before the call.
                var type = explorer.GetQueryType();

                var result = await explorer.QueryRequest(JsonHelper.ToObject(request.Query, type), token);

                return Json(result);
            }
            catch(IncorrectTelegramTokenException)
            {
                // A rejected Telegram token comes back as a successful response whose body is
                // false, which keeps it apart from every other failure, all of which become 400.
                return Ok(false);
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
    }

    /// <summary>
    /// Body of the Rename action: Descriptor selects the configurator, Id names the configuration
    /// and Name is the new name passed to it.
    /// </summary>
    public class RenameRequestModel
    {
        public string Descriptor { get; set; }
        
        public string Id { get; set; }
        
        public string Name { get; set; }
    }
}
