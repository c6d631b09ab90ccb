/*
 * Looks up car records and car groups on the analytics server for one endpoint and keeps each
 * answer in a shared memory cache. Both lookups take the same one-slot semaphore, check the cache,
 * and only on a miss build request parameters from the endpoint settings, decoding the stored
 * password, and call the license plate API. Because lookups are serialized, a second caller for
 * the same id waits, then finds the first caller's cached answer instead of querying the server
 * again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using NetVideo.Analytics.SDK;
using NotificationService.Core.Contracts;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    public class CarResolver
    {
        private readonly IMemoryCache _cache;
        private readonly IPasswordProtectionService _passwordProtectionService;
        private readonly EndPoint _endPoint;
        /// <summary>
        /// One slot shared by GetCarInfo and GetCarGroup, so at most one lookup of either kind runs
        /// per resolver at a time.
        /// </summary>
        private readonly SemaphoreSlim _sync;

        public CarResolver(EndPoint endPoint, IMemoryCache cache, IPasswordProtectionService passwordProtectionService)
        {
            _sync = new SemaphoreSlim(1);
            _endPoint = endPoint;
            _cache = cache;
            _passwordProtectionService = passwordProtectionService;
        }

        public async Task<GetCarProperties> GetCarInfo(string carId, CancellationToken token)
        {
            // Keys are private struct types, so no other code can build a matching key in the same
            // cache, and a car id never hits a group entry that has the same text.
            var carKey = new CarKey(carId);

            // Taken before the try so the finally releases only a slot that was actually acquired.
            await _sync.WaitAsync();
            try
            {
                if (!_cache.TryGetValue(carKey, out GetCarProperties result))
                {
                    var api = AnalyticServiceHttp.Instance;

                    var endpointSettings = _endPoint.Settings;
                    var address = new Uri(endpointSettings.Address);
                    var serverUser = new ServerUser(endpointSettings.Login, _passwordProtectionService.Decode(endpointSettings.Password));

                    var rp = new RequestParameters
                    {
                        ServerAddress = address,
                        Timeout = TimeSpan.FromSeconds(5),
                        User = serverUser,
                    };

                    result = await api.LicensePlateRecognition.GetCarAsync(carId, rp, token);
                    // Stored without expiration options, so the entry stays until the cache itself
                    // evicts or removes it.
                    _cache.Set(carKey, result);
                }

                return result;
            }
            finally
            {
                // Released in finally so a failed or cancelled server call does not leave the slot
                // held and block every later lookup.
                _sync.Release();
            }
        }

        public async Task<CarGroup> GetCarGroup(string groupId, CancellationToken token)
        {
            var groupKey = new CarGroupKey(groupId);

            await _sync.WaitAsync();
            try
            {
                if (!_cache.TryGetValue(groupKey, out CarGroup carGroup))
                {
                    var api = AnalyticServiceHttp.Instance;

                    var endpointSettings = _endPoint.Settings;
                    var address = new Uri(endpointSettings.Address);
                    var serverUser = new ServerUser(endpointSettings.Login, _passwordProtectionService.Decode(endpointSettings.Password));

                    var rp = new RequestParameters
                    {
                        ServerAddress = address,
                        Timeout = TimeSpan.FromSeconds(5),
                        User = serverUser,
                    };

                    var groups = await api.LicensePlateRecognition.GetAllCarGroupsAsync(rp, token);

                    foreach (var group in groups)
                    {
                        // The server returns all groups and the match is case-insensitive, so
                        // "abc" finds a group whose ID is "ABC".
                        if (groupId.Equals(group.ID, StringComparison.OrdinalIgnoreCase))
                        {
                            carGroup = group;
                        }

                        // Written on each pass with the current value: before a match it stores
                        // null, after a match the match, and with an empty list nothing is stored.
                        _cache.Set(groupKey, carGroup);
                    }
                }

                return carGroup;
            }
            finally
            {
                _sync.Release();
            }
        }

        /// <summary>
        /// A key holds the id itself, so distinct ids never share a cache entry.
        /// </summary>
        private struct CarKey
        {
            private readonly string _carKey;
            public CarKey(string carId)
            {
                _carKey = carId;
            }
        }

        private struct CarGroupKey
        {
            private readonly string _carGroupKey;
            public CarGroupKey(string carGroupId)
            {
                _carGroupKey = carGroupId;
            }
        }
    }
}
