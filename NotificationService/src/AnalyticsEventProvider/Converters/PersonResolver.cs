/*
 * Looks up persons and person groups on the analytics server's face recognition API for one
 * endpoint and caches each answer in a shared memory cache. Both methods take the same one-slot
 * semaphore, check the cache, and only on a miss build request parameters from the endpoint
 * settings, decoding the stored password, before calling the server. Serializing the lookups lets
 * a waiting caller for the same id pick up the cached result instead of querying again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using NetVideo.Analytics.SDK;
using NotificationService.Core.Contracts;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    public class PersonResolver
    {
        /// <summary>
        /// One slot shared by both lookups, so only one person or group lookup runs per resolver at
        /// a time.
        /// </summary>
        private readonly SemaphoreSlim _sync;
        private readonly EndPoint _endPoint;
        private readonly IMemoryCache _cache;
        private readonly IPasswordProtectionService _passwordProtectionService;

        public PersonResolver(EndPoint endPoint, IMemoryCache cache, IPasswordProtectionService passwordProtectionService)
        {
            _sync = new SemaphoreSlim(1);
            _endPoint = endPoint;
            _cache = cache;
            _passwordProtectionService = passwordProtectionService;
        }

        public async Task<PersonData> GetPersonInfoAsync(string personId, CancellationToken token)
        {
            // A cancelled token ends the wait with an exception before the try, so the finally
            // never releases a slot that was not taken.
            await _sync.WaitAsync(token).ConfigureAwait(false);
            try
            {
                // A private struct key compares by its id, so entries cannot collide with other
                // code's keys or with a group entry that has the same text.
                if (!_cache.TryGetValue(new PersonKey(personId), out PersonData person))
                {
                    var api = AnalyticServiceHttp.Instance;

                    var endpointSettings = _endPoint.Settings;
                    // Five-minute timeout, against five seconds in CarResolver.
                    RequestParameters rp = new RequestParameters
                    {
                        ServerAddress = new Uri(endpointSettings.Address),
                        User = new ServerUser(endpointSettings.Login, _passwordProtectionService.Decode(endpointSettings.Password)),
                        Timeout = TimeSpan.FromMinutes(5)
                    };

                    person = await api.FaceRecognition.GetPersonAsync(personId, rp, token)
                        .ConfigureAwait(false);

                    // Stored without expiration options, so it stays until the cache evicts or
                    // removes it.
                    _cache.Set(new PersonKey(personId), person);
                }

                return person;
            }
            finally
            {
                // Released in finally so a failed or cancelled server call does not leave the slot
                // held and block every later lookup.
                _sync.Release();
            }
        }

        public async Task<PersonGroup> GetPersonGroupAsync(string groupId, CancellationToken token)
        {
            await _sync.WaitAsync(token).ConfigureAwait(false);
            try
            {
                if (!_cache.TryGetValue(new PersonGroupKey(groupId), out PersonGroup group))
                {
                    var api = AnalyticServiceHttp.Instance;

                    var endpointSettings = _endPoint.Settings;
                    RequestParameters rp = new RequestParameters
                    {
                        ServerAddress = new Uri(endpointSettings.Address),
                        User = new ServerUser(endpointSettings.Login, _passwordProtectionService.Decode(endpointSettings.Password)),
                        Timeout = TimeSpan.FromMinutes(5)
                    };

                    var groups = await api.FaceRecognition.GetAllGroupsAsync(rp, token)
                        .ConfigureAwait(false);

                    foreach (var candidate in groups)
                    {
                        // The match is case-insensitive, so "abc" finds a group whose ID is "ABC";
                        // the other groups in the reply are not cached.
                        if (groupId.Equals(candidate.ID, StringComparison.OrdinalIgnoreCase))
                        {
                            group = candidate;
                        }

                        // Written on each pass with the current value: null before a match, the
                        // match afterwards, and nothing at all if the server returns no groups.
                        _cache.Set(new PersonGroupKey(groupId), group);
                    }
                }

                return group;
            }
            finally
            {
                _sync.Release();
            }
        }

        /// <summary>
        /// A key holds the id itself, so distinct ids never share a cache entry.
        /// </summary>
        private struct PersonKey
        {
            private readonly string _personKey;

            public PersonKey(string id) => _personKey = id;
        }

        private struct PersonGroupKey
        {
            private readonly string _groupKey;

            public PersonGroupKey(string id) => _groupKey = id;
        }
    }
}
