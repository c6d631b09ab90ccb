/*
 * Serves authorized JSON endpoints for provider settings. They list provider types and event
 * sources, read, add, update, rename and remove settings objects, and run a provider's explorer
 * query. IProvidersService does the work, and each change is followed by Rebuild on
 * IEventBusService so the bus reflects the new settings. Removing settings also deletes every link
 * whose provider id is among the removed ids, before a single Rebuild. Each action catches all
 * exceptions, including its own argument checks, and answers 400 with an ErrorResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using NotificationService.AnalyticsEventProvider;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Models;

namespace NotificationService.Controllers
{
    [ApiController]
    [Route("api/[Controller]/[Action]")]
    public class ProvidersController : Controller
    {
        /// <summary>
        /// Used only by Add, to record which id a new provider received.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IProvidersService _providersService;
        /// <summary>
        /// Holds the links. Remove cleans up links through it, and Add, Update, Remove and Rename
        /// each call Rebuild on it.
        /// </summary>
        private readonly IEventBusService _busService;

        public ProvidersController(IProvidersService providersService, IEventBusService busService, ILogger<ProvidersController> logger)
        {
            _providersService = providersService;
            _busService = busService;
            _logger = logger;
        }

        /// <summary>
        /// Gets all available providers types
        /// </summary>
        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        [ProducesErrorResponseType(typeof(ErrorResponse))]
        public ActionResult<string[]> GetProviderTypes()
        {
            try
            {
                // Turned into an array, so the JSON result is a plain list of descriptor strings.
                var providers = _providersService.GetProvidersDescriptors().ToArray();
                return Json(providers);
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        /// <summary>
        /// Gets all providers
        /// </summary>
        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult<ProviderDescriptionResponse[]>> GetAllProviders()
        {
            try
            {
                // Holds one entry per event source across all descriptors. A descriptor with no
                // sources adds nothing.
                var result = new List<ProviderDescriptionResponse>();
                foreach (var descriptor in _providersService.GetProvidersDescriptors())
                {
                    // Sources are the settings objects of type "Source". Descriptors are queried
                    // one at a time, and each call is awaited before the next.
                    var analyticsEventSources = await _providersService.GetSettings(descriptor, "Source");
                    // A null list from a descriptor is skipped instead of failing the whole
                    // response.
                    if (analyticsEventSources != null)
                    {
                        // The explicit EventSource loop type casts each object. A settings object
                        // of any other type throws InvalidCastException, and the whole call
                        // returns 400.
                        foreach (EventSource eventSource in analyticsEventSources)
                        {
                            // Icons are the distinct detector names taken from every event of
                            // every channel, with "Detector" appended. For example, events
                            // CrossLine and DvpCrossingLine both give "CrossLineDetector", so one
                            // icon is produced.
                            result.Add(new ProviderDescriptionResponse() {Descriptor = descriptor, Id = eventSource.Id, Name = eventSource.Settings.Name, Icons = eventSource.Settings.Channels.SelectMany(p => p.Events).Select(GetDetectorFromEventType).Select(p => $"{p}Detector").Distinct().ToList() });
                        }
                    }
                }

                return Json(result);
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        /// <summary>
        /// Several SDK event types fold into one detector name. Any type that is not listed keeps
        /// its own name.
        /// </summary>
        static string GetDetectorFromEventType(NetVideo.Analytics.SDK.EventType eventType)
        {
            // Both returned names and enum fallbacks get "Detector" appended by GetAllProviders,
            // so the string here sets the icon name directly.
            switch (eventType)
            {
                case NetVideo.Analytics.SDK.EventType.Motion:
                    return "Motion";
                case NetVideo.Analytics.SDK.EventType.ObjectLeft:
                    return "ObjectLeft";
                case NetVideo.Analytics.SDK.EventType.ObjectRemoved:
                    return "ObjectRemoved";
                case NetVideo.Analytics.SDK.EventType.CrossLine:
                case NetVideo.Analytics.SDK.EventType.DvpCrossingLine:
                    return "CrossLine";
                case NetVideo.Analytics.SDK.EventType.Intrusion:
                case NetVideo.Analytics.SDK.EventType.DvpFenceCrossing:
                    return "Intrusion";
                case NetVideo.Analytics.SDK.EventType.Face:
                case NetVideo.Analytics.SDK.EventType.FaceClassifier:
                    return "Face";
                // The returned name uses a lower-case m, so HeatMap and DvpHeatmap both end up as
                // "HeatmapDetector".
                case NetVideo.Analytics.SDK.EventType.HeatMap:
                case NetVideo.Analytics.SDK.EventType.DvpHeatmap:
                    return "Heatmap";
                // Three types fold together here: Sabotage, Tampering and DvpTampering all become
                // "SabotageDetector".
                case NetVideo.Analytics.SDK.EventType.Sabotage:
                case NetVideo.Analytics.SDK.EventType.Tampering:
                case NetVideo.Analytics.SDK.EventType.DvpTampering:
                    return "Sabotage";
                case NetVideo.Analytics.SDK.EventType.Counter:
                case NetVideo.Analytics.SDK.EventType.DvpPeopleCounter:
                    return "Counter";
                case NetVideo.Analytics.SDK.EventType.Fire:
                    return "Fire";
                case NetVideo.Analytics.SDK.EventType.Smoke:
                    return "Smoke";
                case NetVideo.Analytics.SDK.EventType.Speed:
                case NetVideo.Analytics.SDK.EventType.DvpSpeed:
                case NetVideo.Analytics.SDK.EventType.DvpOverSpeed:
                    return "Speed";
                case NetVideo.Analytics.SDK.EventType.LoudSound:
                    return "LoudSound";
                case NetVideo.Analytics.SDK.EventType.FaceRecognition:
                case NetVideo.Analytics.SDK.EventType.DvpFaceRecognition:
                    return "FaceRecognition";
                case NetVideo.Analytics.SDK.EventType.HiddenFace:
                    return "HiddenFace";
                case NetVideo.Analytics.SDK.EventType.LicensePlateRecognition:
                    return "LicensePlateRecognition";
                // The returned name differs from the member's own name, so the icon becomes
                // "WagonRecognitionDetector".
                case NetVideo.Analytics.SDK.EventType.DvpStoppedVehicle:
                    return "WagonRecognition";
                case NetVideo.Analytics.SDK.EventType.Human:
                case NetVideo.Analytics.SDK.EventType.DvpPeople:
                case NetVideo.Analytics.SDK.EventType.DvpCrowd:
                    return "Human";
                case NetVideo.Analytics.SDK.EventType.DvpQueue:
                case NetVideo.Analytics.SDK.EventType.DvpStoppedHuman:
                    return "Activity";
                case NetVideo.Analytics.SDK.EventType.Object:
                case NetVideo.Analytics.SDK.EventType.DvpObject:
                case NetVideo.Analytics.SDK.EventType.DvpVehicleNearCurb:
                    return "Object";
                // Three zone-related members collapse into a single "RoomControlDetector" icon.
                case NetVideo.Analytics.SDK.EventType.DvpPresenceOnZoneBegin:
                case NetVideo.Analytics.SDK.EventType.DvpMultiZone:
                case NetVideo.Analytics.SDK.EventType.DvpOnZone:
                    return "RoomControl";
                case NetVideo.Analytics.SDK.EventType.DvpStartOrStopDevice:
                case NetVideo.Analytics.SDK.EventType.DvpStartDevice:
                    return "DeviceControl";
                case NetVideo.Analytics.SDK.EventType.DvpPersonControlSystem:
                    return "PersonalControl";
                case NetVideo.Analytics.SDK.EventType.DvpZoneControlSystem:
                    return "ZoneControl";
                // The name is plural here, which gives "QRCodesDetector".
                case NetVideo.Analytics.SDK.EventType.QRCode:
                    return "QRCodes";
                case NetVideo.Analytics.SDK.EventType.SmokingSystem:
                    return "SmokingControl";
                // Unlisted members keep their enum name through ToString. A value with no named
                // member prints as its number, so its icon is that number followed by "Detector".
                default:
                    return eventType.ToString();
            }
        }

        /// <summary>
        /// Gets array of available settings objects
        /// </summary>
        /// <param name="descriptor">Provider descriptor</param>
        /// <param name="objectType">Object type name (see <see cref="ObjectReferenceType"/> class definition)</param>
        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        [ProducesErrorResponseType(typeof(ErrorResponse))]
        public async Task<ActionResult<IReadOnlyList<object>>> GetSettings(string descriptor, string objectType)
        {
            try
            {
                // Null and empty are both rejected with ArgumentNullException, which the catch
                // turns into 400.
                if (string.IsNullOrEmpty(descriptor))
                {
                    throw new ArgumentNullException(nameof(descriptor));
                }

                if (string.IsNullOrEmpty(objectType))
                {
                    throw new ArgumentNullException(nameof(objectType));
                }

                // objectType selects which kind of settings object to list, just as "Source" does
                // in GetAllProviders.
                var response = await _providersService.GetSettings(descriptor, objectType);
                return Json(response);
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        /// <summary>
        /// Gets specific object settings
        /// </summary>
        /// <param name="descriptor">Provider name</param>
        /// <param name="objectType">Object type name (see <see cref="ObjectReferenceType"/> class definition)</param>
        /// <param name="id">Objects Id</param>
        [HttpGet]
        [Authorize]
        [Produces("application/json")]
        [ProducesErrorResponseType(typeof(ErrorResponse))]
        public async Task<ActionResult<object>> GetSetting(string descriptor, string objectType, string id)
        {
            try
            {
                // All three values are required, and the first one found missing is named in the
                // error.
                if (string.IsNullOrEmpty(descriptor))
                {
                    throw new ArgumentNullException(nameof(descriptor));
                }

                if (string.IsNullOrEmpty(objectType))
                {
                    throw new ArgumentNullException(nameof(objectType));
                }

                if (string.IsNullOrEmpty(id))
                {
                    throw new ArgumentNullException(nameof(id));
                }

                var response = await _providersService.GetSetting(descriptor, objectType, id);
                return Json(response);
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        /// <summary>
        /// Adds new settings
        /// </summary>
        /// <param name="body">Data to add</param>
        [HttpPost]
        [Authorize]
        [Produces("application/json", Type =typeof(string))]
        public async Task<ActionResult<string>> Add([FromBody] AddRequest body)
        {
            try
            {
                // A null body raises ArgumentNullException, which the catch turns into 400.
                if (body == null)
                {
                    throw new ArgumentNullException(nameof(body));
                }

                // Data carries the object type and its raw settings JSON. Descriptor stays on the
                // outer body.
                var request = body.Data;

                // The provider names the CLR type its settings must have, so this one endpoint
                // accepts any provider's settings shape.
                var settingsType = _providersService.GetSettingsType(body.Descriptor, request.Type);
                // The untyped JSON is converted to that type before the provider sees it, and a
                // conversion failure lands in the catch.
                var model = new AddSettingsModel
                {
                    Type = request.Type,
                    Settings = JsonHelper.ToObject(request.Settings, settingsType)
                };

                // Rebuild and the log entry follow only a successful Add. If Add throws, neither
                // happens.
                var id = await _providersService.Add(body.Descriptor, model);
                _busService.Rebuild();
                _logger.LogInformation($"Added '{body.Descriptor}' provider with id '{id}'");

                // The new id goes back to the client as a JSON string.
                return Json(id);
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        /// <summary>
        /// Updates settings
        /// </summary>
        /// <param name="body">Data to update</param>
        [HttpPost]
        [Authorize]
        [Produces("application/json", Type = typeof(string))]
        [ProducesErrorResponseType(typeof(ErrorResponse))]
        public async Task<ActionResult> Update([FromBody] UpdateRequest body)
        {
            try
            {
                if (body == null)
                {
                    throw new ArgumentNullException(nameof(body));
                }

                var request = body.Data;
                // Uses the same type lookup as Add, and the Id chooses which existing object is
                // replaced.
                var settingsType = _providersService.GetSettingsType(body.Descriptor, request.Type);
                var model = new UpdateSettingsModel
                {
                    Id = request.Id,
                    Type = request.Type,
                    Settings = JsonHelper.ToObject(request.Settings, settingsType)
                };

                // Rebuild runs only once the update has completed without throwing.
                await _providersService.Update(body.Descriptor, model);
                _busService.Rebuild();
                return Ok();
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }

        /// <summary>
        /// Removes settings
        /// </summary>
        /// <param name="request">Data to remove</param>
        [HttpPost]
        [Authorize]
        [Produces("application/json")]
        [ProducesErrorResponseType(typeof(ErrorResponse))]
        public async Task<ActionResult> Remove([FromBody] RemoveRequest request)
        {
            try
            {
                if (request == null)
                {
                    throw new ArgumentNullException(nameof(request));
                }

                // Removal needs only the id and the type, so no settings JSON is parsed.
                var requestData = request.Data;
                var model = new RemoveSettingsModel
                {
                    Id = requestData.Id,
                    Type = requestData.Type
                };

                // The provider returns the list of ids it removed, and each one is used below to
                // find dependent links.
                var removedIds = await _providersService.Remove(request.Descriptor, model);

                //Remove links
                foreach (string removedId in removedIds)
                {
                    // Links are looked up by this descriptor and each removed id, then deleted one
                    // at a time. A failure partway through keeps the earlier deletions and skips
                    // Rebuild.
                    var links = await _busService.GetLinksByProviderId(request.Descriptor, removedId);
                    foreach (var link in links)
                    {
                        await _busService.Remove(link.Id);
                    }
                }

                // Rebuild runs once, after both the settings and their links are gone.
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
        public async Task<ActionResult> Explore(ExploreRequestModel request, CancellationToken token)
        {
            try
            {
                if (request == null)
                {
                    throw new ArgumentNullException(nameof(request));
                }

                // An empty descriptor gets a direct message instead of an exception, and both
                // paths end as 400.
                if (string.IsNullOrEmpty(request.Descriptor))
                {
                    return BadRequest(ErrorResponse.Create("The descriptor is not specified "));
                }

                // Each provider supplies its own explorer, which names the CLR type its query JSON
                // must be converted to.
                var explorer = _providersService.GetExplorer(request.Descriptor);
                var queryType = explorer.GetQueryType();
                object query = JsonHelper.ToObject(request.Query, queryType);
                // The request's cancellation token is passed to the explorer, so an aborted call
                // can stop the query.
                var result = await explorer.QueryRequest(query, token);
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
        public async Task<ActionResult> Rename([FromBody] RenameRequestModel request)
        {
            try
            {
                // The rename goes to the provider and is followed by Rebuild, as with the other
                // changes.
                await _providersService.Rename(request.Descriptor, request.Id, request.Name);
                _busService.Rebuild();
                return Ok();
            }

            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
    }
}
