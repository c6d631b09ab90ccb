/*
 * Builds a face-identified notification naming the recognised person and their groups, resolved
 * through a PersonResolver that caches server lookups. The person is fetched first; group names
 * are then looked up one at a time through the same resolver.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;
using NotificationService.Core;
using NotificationService.Core.Contracts;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class FaceIdentifiedEventConverter : BaseAnalyticsEventConverter<FaceIdentifiedEvent>
    {
        private readonly PersonResolver _resolver;

        public FaceIdentifiedEventConverter(EndPoint endPoint, IMemoryCache cache, IStringLocalizer localizer, IPasswordProtectionService passwordProtectionService)
            : base(localizer)
        {
            // One resolver per converter, working over the injected cache.
            _resolver = new PersonResolver(endPoint, cache, passwordProtectionService);
        }

        protected override async Task<NotificationEvent> ConvertOverride(string providerId, FaceIdentifiedEvent fie, CancellationToken token)
        {
            var result = await CreateEvent(providerId, fie);

            // With no PersonID, or when the lookup returns null, the message stays as CreateEvent
            // left it.
            if (!string.IsNullOrEmpty(fie.PersonID))
            {
                var person = await _resolver.GetPersonInfoAsync(fie.PersonID, token);
                if (person != null)
                {
                    var personFullName = person.GetFullName();

                    result.Message = Localizer["FaceIdentified", personFullName];

                    var groupsNames = new List<string>();
                    foreach (var id in fie.Groups)
                    {
                        var personGroup = await _resolver.GetPersonGroupAsync(id, token);
                        // A group the server does not know appears as the fixed, unlocalized text
                        // "Unknown group".
                        groupsNames.Add(personGroup?.Name ?? "Unknown group");
                    }

                    // Names are joined in event order, e.g. "Staff; Visitors".
                    var groupsValue = string.Join("; ", groupsNames);
                    result.Message += $" ({Localizer["FaceIdentifedGroups", groupsValue]})";
                }
            }

            return result;
        }
    }
}
