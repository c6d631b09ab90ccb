/*
 * Lets callers browse what an analytics server exposes (endpoints, channels and their detectors,
 * persons, cars, their groups, and per-channel zone or line slots) and turns the SDK results into
 * the notification service's own models. QueryRequest is the single public entry point: it picks a
 * handler by the runtime type of the query object. Each handler reads the current
 * AnalyticsConfiguration section, resolves the endpoint id with TryGetEndPoint, builds
 * RequestParameters from its address and decoded credentials, and calls
 * AnalyticServiceHttp.Instance. The private Get...Model helpers then map the SDK objects. The only
 * state kept between calls is the two injected services, held in readonly fields.
 */
using NetVideo.Analytics.SDK;
using NetVideo.Analytics.SDK.Http;
using NotificationService.AnalyticsEventProvider.Models;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Contracts;
using NotificationService.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AnalyticPersonData = NetVideo.Analytics.SDK.PersonData;
using AnalyticsPersonGroup = NetVideo.Analytics.SDK.PersonGroup;

namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    /// Implements IExplorer for the analytics source; GetQueryType and QueryRequest are its public
    /// surface, and TryGetEndPoint is also public.
    /// </summary>
    public class AnalyticsSourceExplorer : IExplorer
    {
        /// <summary>
        /// Configuration is read again on every query rather than cached, so edits to the analytics
        /// section apply to the next request.
        /// </summary>
        private readonly IConfigurationService _configService;
        /// <summary>
        /// Used only to decode stored endpoint passwords before they are sent to the server.
        /// </summary>
        private readonly IPasswordProtectionService _passwordProtectionService;

        public AnalyticsSourceExplorer(IConfigurationService configService,
            IPasswordProtectionService passwordProtectionService)
        {
            _configService = configService;
            _passwordProtectionService = passwordProtectionService;
        }

        /// <summary>
        /// Turns a channel's raw detector list into definition models, each with an Id, a
        /// Description and the event types it can raise. The Id is the enum member name, and the
        /// Description comes from the enum member's DescriptionAttribute. Detectors rejected by
        /// DetectorFilter are skipped, so the result can be shorter than the input or empty.
        /// </summary>
        private DetectorDefinitionModel[] GetEventTypes(AnalyticsDetectorType[] detectors)
        {
            var result = new List<DetectorDefinitionModel>(detectors.Length);
            foreach (var detectorType in detectors.Where(DetectorFilter))
            {
                // Reading .Description directly assumes every detector value that passes the
                // filter carries a DescriptionAttribute.
                var detectorDescription = detectorType.GetEnumAttribute<DescriptionAttribute>().Description;
                // EventTypes receives the iterator from GetTypes, so its event list is produced
                // only when that sequence is enumerated.
                var detectorDefinitionModel = new DetectorDefinitionModel()
                {
                    Id = detectorType.ToString(),
                    Description = detectorDescription,
                    EventTypes = GetTypes(detectorType),
                };
                result.Add(detectorDefinitionModel);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Excludes ReceivablesCheck, so that detector and its begin/end events never show up in
        /// channel definitions, even though GetTypes still maps it.
        /// </summary>
        private bool DetectorFilter(AnalyticsDetectorType detectorType)
        {
            return detectorType != AnalyticsDetectorType.ReceivablesCheck;
        }

        /// <summary>
        /// Finds the endpoint whose Id equals the given id, ignoring case with ordinal comparison,
        /// and takes the first match if there are several. On success it returns the parsed server
        /// Uri and a ServerUser carrying the login and the decoded password. A null EndPoints list
        /// or no match returns false with both outputs null. The id must not be null whenever
        /// EndPoints is present, because id.Equals is called on it.
        /// </summary>
        public bool TryGetEndPoint(AnalyticsConfiguration section, string id, out Uri server, out ServerUser credential)
        {
            if (section.EndPoints != null)
            {
                var endPoint = section.EndPoints.FirstOrDefault((p) => id.Equals(p.Id, StringComparison.OrdinalIgnoreCase));
                if (endPoint != null)
                {
                    // new Uri throws UriFormatException when the configured address is not a valid
                    // absolute URI, so a bad address surfaces as an exception rather than a false
                    // result.
                    server = new Uri(endPoint.Settings.Address);
                    credential = new ServerUser(endPoint.Settings.Login, _passwordProtectionService.Decode(endPoint.Settings.Password));
                    return true;
                }
            }
            server = null;
            credential = null;
            return false;
        }

        /// <summary>
        /// Lists the enabled channels of one endpoint together with their usable detectors. An
        /// unknown endpoint id throws ArgumentOutOfRangeException.
        /// </summary>
        private async Task<ChannelDefinitionModel[]> GetChannelsAsync(ChannelsQuery query)
        {
            var config = await _configService.GetSection<AnalyticsConfiguration>().ConfigureAwait(false);
            if (!TryGetEndPoint(config, query.EndPointId, out var server, out var credential))
            {
                throw new ArgumentOutOfRangeException(nameof(query.EndPointId));
            }
            var client = AnalyticServiceHttp.Instance;
            var parameters = new RequestParameters
            {
                ServerAddress = server,
                User = credential,
                Timeout = TimeSpan.FromMinutes(3),
            };
            var channelsInfo = await client.Channels.GetAnalyticsChannelsInfoAsync(parameters, CancellationToken.None).ConfigureAwait(false);
            var result = new List<ChannelDefinitionModel>(channelsInfo.Count);
            // Disabled channels are skipped. A channel is also dropped when filtering leaves it
            // with no detectors. For example, a channel whose only detector is ReceivablesCheck is
            // not listed.
            foreach (var channelInfo in channelsInfo)
            {
                if (channelInfo.IsEnabled)
                {
                    var channelModel = new ChannelDefinitionModel
                    {
                        Index = channelInfo.Index,
                        Name = channelInfo.Name,
                        Detectors = GetEventTypes(channelInfo.Detectors)
                    };
                    if (channelModel.Detectors.Length > 0)
                    {
                        result.Add(channelModel);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Maps a detector to the event types it can produce. Detectors with a state span yield a
        /// Begin/End pair, some also yield a single instant event, and LicensePlateRecognition
        /// yields two plate-related events. A detector type with no case here yields an empty
        /// sequence, and no exception is raised.
        /// </summary>
        private static IEnumerable<EventType> GetTypes(AnalyticsDetectorType detectorType)
        {
            switch (detectorType)
            {
                case AnalyticsDetectorType.Faceness:
                    yield return EventType.FacesDetected;
                    break;
                case AnalyticsDetectorType.SilhouetteDetection:
                    yield return EventType.SilhouetteDetection;
                    break;
                case AnalyticsDetectorType.HeadDetection:
                    yield return EventType.HeadDetection;
                    break;
                case AnalyticsDetectorType.CrowdDetection:
                    yield return EventType.CrowdDetectorBegin;
                    yield return EventType.CrowdDetectorEnd;
                    break;
                case AnalyticsDetectorType.OutOfFocusDetection:
                    yield return EventType.OutOfFocusDetectionBegin;
                    yield return EventType.OutOfFocusDetectionEnd;
                    break;
                case AnalyticsDetectorType.LicensePlateRecognition:
                    yield return EventType.LicensePlateDetection;
                    yield return EventType.CarArriveRecognition;
                    break;
                case AnalyticsDetectorType.ReceivablesCheck:
                    yield return EventType.ReceivablesCheckBegin;
                    yield return EventType.ReceivablesCheckEnd;
                    break;
                // Intrusion, motion, cross-line, line-cross and min-area detectors each yield
                // three events: the instant event followed by its Begin and End.
                case AnalyticsDetectorType.IntrusionDetection:
                    yield return EventType.IntrusionDetection;
                    yield return EventType.IntrusionDetectionBegin;
                    yield return EventType.IntrusionDetectionEnd;
                    break;
                case AnalyticsDetectorType.MaskDetection:
                    yield return EventType.MaskDetectionBegin;
                    yield return EventType.MaskDetectionEnd;
                    break;
                case AnalyticsDetectorType.FindObject:
                    yield return EventType.ObjectFound;
                    break;
                case AnalyticsDetectorType.VideoDiagnostics:
                    yield return EventType.VideoDiagnosticsStatus;
                    break;
                case AnalyticsDetectorType.MotionDetection:
                    yield return EventType.MotionDetection;
                    yield return EventType.MotionDetectionBegin;
                    yield return EventType.MotionDetectionEnd;
                    break;
                case AnalyticsDetectorType.ArmedPersonDetection:
                    yield return EventType.ArmedPersonDetection;
                    break;
                case AnalyticsDetectorType.ActivityDetection:
                    yield return EventType.ActivityDetectionBegin;
                    yield return EventType.ActivityDetectionEnd;
                    break;
                case AnalyticsDetectorType.IllegalParkingDetection:
                    yield return EventType.IllegalVehicleParking;
                    break;
                case AnalyticsDetectorType.CarStopDetection:
                    yield return EventType.CarStopped;
                    break;
                case AnalyticsDetectorType.PresenceEstimator:
                    yield return EventType.PresenceEstimatorStatus;
                    break;
                case AnalyticsDetectorType.CrossLineDetection:
                    yield return EventType.CrossLineDetection;
                    yield return EventType.CrossLineDetectionBegin;
                    yield return EventType.CrossLineDetectionEnd;
                    break;
                // Person identification yields both an identify event and an exit event.
                case AnalyticsDetectorType.PersonIdentification:
                    yield return EventType.PersonIdentifyStateEvent;
                    yield return EventType.ExitPersonStateEvent;
                    break;
                case AnalyticsDetectorType.LineCrossDetection:
                    yield return EventType.LineCrossDetection;
                    yield return EventType.LineCrossDetectionBegin;
                    yield return EventType.LineCrossDetectionEnd;
                    break;
                case AnalyticsDetectorType.MinAreaDetection:
                    yield return EventType.MinAreaDetection;
                    yield return EventType.MinAreaDetectionBegin;
                    yield return EventType.MinAreaDetectionEnd;
                    break;
                case AnalyticsDetectorType.PeopleCounting:
                    yield return EventType.PeopleCountingLineEntered;
                    yield return EventType.PeopleCountingLineExited;
                    break;
                case AnalyticsDetectorType.CarIllegalExitDetection:
                    yield return EventType.CarIllegalSentOut;
                    break;
                case AnalyticsDetectorType.CarBlackListRecognition:
                    yield return EventType.CarBlackRecognition;
                    break;
                case AnalyticsDetectorType.CarWhiteListRecognition:
                    yield return EventType.CarWhiteRecognition;
                    break;
                case AnalyticsDetectorType.CarExitDetection:
                    yield return EventType.CarExitRecognition;
                    break;
            }
        }

        /// <summary>
        /// Returns the configured endpoints as a new list, or an empty list when the section has
        /// none. No server is contacted.
        /// </summary>
        private async Task<IReadOnlyList<EndPoint>> GetEndPoints()
        {
            var section = await _configService.GetSection<AnalyticsConfiguration>();
            if (section.EndPoints == null)
            {
                return new List<EndPoint>(0);
            }
            return section.EndPoints.ToList();
        }

        /// <summary>
        /// Reports AnalyticsQueryBase as the query type. QueryRequest only accepts the concrete
        /// query classes named in its switch.
        /// </summary>
        public Type GetQueryType()
        {
            return typeof(AnalyticsQueryBase);
        }

        /// <summary>
        /// Dispatches on the runtime type of the query, and the first matching case wins. Any other
        /// object, including null, throws ArgumentOutOfRangeException. The token is forwarded only
        /// to the car, car-group and find-number handlers; the others call the server with
        /// CancellationToken.None.
        /// </summary>
        public async Task<object> QueryRequest(object query, CancellationToken token)
        {
            switch (query)
            {
                case EndPointsQuery endPoints:
                    return await GetEndPoints();
                case ChannelsQuery channels:
                    return await GetChannelsAsync(channels);
                case CarsQuery cars:
                    return await GetCars(cars, token);
                case PersonesQuery personsQuery:
                    return await GetPersonsAsync(personsQuery);
                case PersonesGroupQuery personGroupsQuery:
                    return await GetPersonesGroupsAsync(personGroupsQuery);
                case CarGroupsQuery groupsQuery:
                    return await GetCarGroups(groupsQuery, token);
                case FindNumberQuery findNumberQuery:
                    return await GetFindNumber(findNumberQuery, token);
                case CrossingLinesQuery crossingLinesQuery:
                    return await GetCrossLines(crossingLinesQuery, token);
                case IntrusionAreasQuery intrusionAreasQuery:
                    return await GetIntrusionAreas(intrusionAreasQuery, token);
                case ActivityZonesQuery zonesQuery:
                    return await GetActivityZones(zonesQuery, token);
                default:
                    throw new ArgumentOutOfRangeException(nameof(query));
            }
        }

        /// <summary>
        /// Activity zones, intrusion areas and crossing lines share GetCountConfigurationObject.
        /// They differ only in the settings type they look for and in whether Areas or Lines are
        /// counted.
        /// </summary>
        private async Task<IReadOnlyList<ChannelIndexedObject>> GetActivityZones(ActivityZonesQuery zonesQuery, CancellationToken token)
        {
            return await GetCountConfigurationObject<BaseActivityDetectorSettings>(zonesQuery.EndPointId, zonesQuery.Channels, (p) => p.Areas.Count);
        }

        private async Task<IReadOnlyList<ChannelIndexedObject>> GetIntrusionAreas(IntrusionAreasQuery areaQuery, CancellationToken token)
        {
            return await GetCountConfigurationObject<IntrusionDetectorSettings>(areaQuery.EndPointId, areaQuery.Channels, (p) => p.Areas.Count);
        }

        private async Task<IReadOnlyList<ChannelIndexedObject>> GetCrossLines(CrossingLinesQuery crossLine, CancellationToken token)
        {
            return await GetCountConfigurationObject<CrossLineDetectorSettings>(crossLine.EndPointId, crossLine.Channels, (p) => p.Lines.Count);
        }

        /// <summary>
        /// For each requested channel, in order, it asks the server how many configured objects the
        /// TDetector settings hold, then emits one ChannelIndexedObject per object with indexes 0
        /// to count-1. For example, channels [1, 4] with counts 2 and 0 give (1,0) and (1,1).
        /// Channels are fetched one after another, not in parallel.
        /// </summary>
        private async Task<IReadOnlyList<ChannelIndexedObject>> GetCountConfigurationObject<TDetector>(string endPointId, IEnumerable<int> channels, Func<TDetector, int> getCount)
            where TDetector : DetectorSettings
        {
            var config = await _configService.GetSection<AnalyticsConfiguration>();
            if (!TryGetEndPoint(config, endPointId, out var serverUri, out var credential))
            {
                // Throws with the literal name "EndPointId", because there is no query object here
                // whose property could be named with nameof.
                throw new ArgumentOutOfRangeException("EndPointId");
            }
            var result = new List<ChannelIndexedObject>();
            foreach (var channel in channels)
            {
                var count = await GetCountConfigurationObjectAsync(serverUri, credential, channel, getCount);
                // Enumerable.Range throws ArgumentOutOfRangeException if count is negative. A
                // count of 0 adds nothing for that channel.
                var objectsOnChannel = Enumerable.Range(0, count).Select((index) => new ChannelIndexedObject
                {
                    Channel = channel,
                    Index = index,
                });
                result.AddRange(objectsOnChannel);
            }
            return result;
        }

        /// <summary>
        /// Fetches one channel's full configuration with a five-minute timeout and applies getCount
        /// to the first detector settings object that is a TDetector. Subclasses of TDetector also
        /// match because the check uses the is operator. If the channel has no such detector, the
        /// count is 0.
        /// </summary>
        private async Task<int> GetCountConfigurationObjectAsync<TDetector>(Uri serverUri, ServerUser credential, int channelIndex, Func<TDetector, int> getCount) where TDetector : DetectorSettings
        {
            var requestParameters = new RequestParameters
            {
                ServerAddress = serverUri,
                User = credential,
                Timeout = TimeSpan.FromMinutes(5),
            };
            var channel = await AnalyticServiceHttp.Instance.Channels.GetAnalyticsChannelAsync(channelIndex, requestParameters, CancellationToken.None).ConfigureAwait(false);
            var configuration = channel.Analytics.Detectors.FirstOrDefault((p) => p is TDetector);
            if (configuration == null)
            {
                return 0;
            }
            return getCount.Invoke((TDetector)configuration);
        }

        /// <summary>
        /// With an empty or null Id, returns every person on the server. With an Id, returns a
        /// one-element list, or throws IdentifierNotFoundException when the server returns null for
        /// it.
        /// </summary>
        private async Task<IReadOnlyList<PersonModel>> GetPersonsAsync(PersonesQuery query)
        {
            var config = await _configService.GetSection<AnalyticsConfiguration>().ConfigureAwait(false);
            if (!TryGetEndPoint(config, query.EndPointId, out var serverUri, out var credential))
            {
                throw new ArgumentOutOfRangeException(nameof(query.EndPointId));
            }
            var client = AnalyticServiceHttp.Instance;
            var requestParameters = new RequestParameters
            {
                ServerAddress = serverUri,
                User = credential,
                Timeout = TimeSpan.FromMinutes(5),
            };
            if (string.IsNullOrEmpty(query.Id))
            {
                var result = await client.FaceRecognition.GetAllPersonsAsync(requestParameters, CancellationToken.None).ConfigureAwait(false);
                return result.Select(GetPersonModel).ToList();
            }
            var data = await client.FaceRecognition.GetPersonAsync(query.Id, requestParameters, CancellationToken.None).ConfigureAwait(false);
            if (data == null)
            {
                throw new IdentifierNotFoundException(query.Id, "Person");
            }
            // Enumerable.Repeat(data, 1) wraps the single person so that both branches return the
            // same list shape through GetPersonModel.
            return Enumerable.Repeat(data, 1).Select(GetPersonModel).ToList();
        }

        /// <summary>
        /// The server is always asked for all groups, and the Id filter is applied locally with
        /// exact, case-sensitive string equality. A non-empty Id with no match throws
        /// IdentifierNotFoundException, and an empty Id returns every group.
        /// </summary>
        private async Task<IReadOnlyList<PersonGroupModel>> GetPersonesGroupsAsync(PersonesGroupQuery query)
        {
            var config = await _configService.GetSection<AnalyticsConfiguration>().ConfigureAwait(false);
            if (!TryGetEndPoint(config, query.EndPointId, out var serverUri, out var credential))
            {
                throw new ArgumentOutOfRangeException(nameof(query.EndPointId));
            }
            var client = AnalyticServiceHttp.Instance;
            var requestParameters = new RequestParameters
            {
                ServerAddress = serverUri,
                User = credential,
                Timeout = TimeSpan.FromMinutes(5),
            };
            IEnumerable<AnalyticsPersonGroup> result = await client.FaceRecognition.GetAllGroupsAsync(requestParameters, CancellationToken.None).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(query.Id))
            {
                result = result.Where((p) => p.ID == query.Id);
                if (!result.Any())
                {
                    throw new IdentifierNotFoundException(query.Id, "Person group");
                }
            }
            return result.Select(GetPersonGroupModel).ToList();
        }

        /// <summary>
        /// Without an Id, lists all cars with only Number, Model and Owner requested, mapped to
        /// plain CarModel. With an Id, fetches that car and maps it to CarDetailModel, which also
        /// carries groups. A null result throws IdentifierNotFoundException.
        /// </summary>
        private async Task<IReadOnlyList<CarModel>> GetCars(CarsQuery query, CancellationToken token)
        {
            var config = await _configService.GetSection<AnalyticsConfiguration>();
            if (!TryGetEndPoint(config, query.EndPointId, out var serverUri, out var credential))
            {
                throw new ArgumentOutOfRangeException(nameof(query.EndPointId));
            }
            var client = AnalyticServiceHttp.Instance;
            if (string.IsNullOrEmpty(query.Id))
            {
                // The requested field names come from the CarDetailModel property names through
                // nameof, so renaming those properties changes what is requested from the server.
                var result = await client.LicensePlateRecognition.GetAllCarsAsync(new string[] { nameof(CarDetailModel.Number), nameof(CarDetailModel.Model), nameof(CarDetailModel.Owner) }, new RequestParameters
                {
                    ServerAddress = serverUri,
                    Timeout = TimeSpan.FromMinutes(5),
                    User = credential
                }, token);
                return result.Select(GetCarModel).ToList();
            }
            else
            {
                var result = await client.LicensePlateRecognition.GetCarAsync(query.Id, new RequestParameters
                {
                    ServerAddress = serverUri,
                    Timeout = TimeSpan.FromMinutes(5),
                    User = credential
                }, token);
                if (result == null)
                {
                    throw new IdentifierNotFoundException(query.Id, "Car");
                }

                // The list holds CarDetailModel items but is returned as IReadOnlyList<CarModel>,
                // which compiles only because IReadOnlyList is covariant and CarDetailModel
                // converts to CarModel.
                return Enumerable.Repeat(result, 1).Select(GetCarDetailModel).ToList();
            }
        }

        /// <summary>
        /// Same pattern as the person groups: fetch all car groups, then filter locally by exact
        /// ID. Here the token is passed through to the server call.
        /// </summary>
        private async Task<IReadOnlyList<CarGroupModel>> GetCarGroups(CarGroupsQuery query, CancellationToken token)
        {
            var config = await _configService.GetSection<AnalyticsConfiguration>();
            if (!TryGetEndPoint(config, query.EndPointId, out var serverUri, out var credential))
            {
                throw new ArgumentOutOfRangeException(nameof(query.EndPointId));
            }
            var client = AnalyticServiceHttp.Instance;
            var requestParameters = new RequestParameters
            {
                ServerAddress = serverUri,
                Timeout = TimeSpan.FromMinutes(5),
                User = credential
            };
            IEnumerable<CarGroup> result = await client.LicensePlateRecognition.GetAllCarGroupsAsync(requestParameters, token);
            if (!string.IsNullOrEmpty(query.Id))
            {
                result = result.Where(p => p.ID == query.Id);
                if (!result.Any())
                {
                    throw new IdentifierNotFoundException(query.Id, "Car group");
                }
            }
            return result.Select(GetCarGroupModel).ToList();
        }

        /// <summary>
        /// Looks up a single car by plate number. Any HttpSendErrorException from the lookup is
        /// turned into a null result instead of an error, so callers must treat null as no car
        /// found or request failed. Other exceptions still propagate.
        /// </summary>
        private async Task<CarModel> GetFindNumber(FindNumberQuery query, CancellationToken token)
        {
            var config = await _configService.GetSection<AnalyticsConfiguration>();
            if (!TryGetEndPoint(config, query.EndPointId, out var serverUri, out var credential))
            {
                throw new ArgumentOutOfRangeException(nameof(query.EndPointId));
            }
            var client = AnalyticServiceHttp.Instance;
            var findNumberQuery = new FindCarByNumberRequest
            {
                Number = query.Number
            };
            var parameters = new RequestParameters
            {
                ServerAddress = serverUri,
                Timeout = TimeSpan.FromMinutes(5),
                User = credential
            };
            try
            {
                var result = await client.LicensePlateRecognition.FindCarByNumberAsync(findNumberQuery, parameters, token);
                return GetCarModel(result);
            }
            catch (HttpSendErrorException)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies only the group's ID and Name.
        /// </summary>
        private CarGroupModel GetCarGroupModel(CarGroup group)
        {
            return new CarGroupModel
            {
                Id = group.ID,
                Name = group.Name,
            };
        }

        /// <summary>
        /// A car without an owner maps to a null Owner rather than an empty person. FullName comes
        /// from the SDK's GetFullName, not from joining the name parts here.
        /// </summary>
        private PersonModel GetOwnerModel(CarOwner owner)
        {
            if (owner == null)
            {
                return null;
            }
            return new PersonModel
            {
                Id = owner.ID,
                FirstName = owner.FirstName,
                LastName = owner.LastName,
                MiddleName = owner.MiddleName,
                FullName = owner.GetFullName(),
            };
        }

        /// <summary>
        /// Joins Brand and Model with a space and skips empty parts. Brand "A" with Model "B" gives
        /// "A B", Brand "A" alone gives "A", and Model "B" alone gives " B" with a leading space. A
        /// null model gives null, and both parts empty give an empty string.
        /// </summary>
        private string GetCarModel(CarBrandModel model)
        {
            if (model == null)
            {
                return null;
            }
            string result = string.Empty;
            if (!string.IsNullOrEmpty(model.Brand))
            {
                result += model.Brand;
            }
            if (!string.IsNullOrEmpty(model.Model))
            {
                result += " " + model.Model;
            }
            return result;
        }

        /// <summary>
        /// Builds the short car form used in lists and number lookups, without groups.
        /// </summary>
        private CarModel GetCarModel(GetCarProperties car)
        {
            return new CarModel
            {
                Id = car.ID,
                Number = car.Number,
                Model = GetCarModel(car.Model),
                Owner = GetOwnerModel(car.Owner)
            };
        }

        /// <summary>
        /// Same fields as the short form plus the car's groups. car.Groups must not be null here,
        /// since Select would throw on it.
        /// </summary>
        private CarDetailModel GetCarDetailModel(GetCarProperties car)
        {
            return new CarDetailModel
            {
                Id = car.ID,
                Number = car.Number,
                Model = GetCarModel(car.Model),
                Owner = GetOwnerModel(car.Owner),
                Groups = car.Groups.Select(GetCarGroupModel).ToList()
            };
        }

        /// <summary>
        /// Maps an SDK person to PersonModel. PersonID becomes Id, and FullName is taken from the
        /// SDK's GetFullName.
        /// </summary>
        private PersonModel GetPersonModel(AnalyticPersonData person)
        {
            return new PersonModel
            {
                Id = person.PersonID,
                FirstName = person.FirstName,
                LastName = person.LastName,
                MiddleName = person.MiddleName,
                FullName = person.GetFullName()
            };
        }

        /// <summary>
        /// Copies only the person group's ID and Name.
        /// </summary>
        private PersonGroupModel GetPersonGroupModel(AnalyticsPersonGroup group)
        {
            return new PersonGroupModel
            {
                Id = group.ID,
                Name = group.Name,
            };
        }
    }
}
