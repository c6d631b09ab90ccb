/*
 * Formats a license plate event as a notification: the plate number alone when the event carries
 * no car id, otherwise the number followed by the owner's name and the names of the car's groups,
 * looked up through a CarResolver.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;
using NotificationService.Core;
using NotificationService.Core.Contracts;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal class LicensePlateRecognitionEventConverter : BaseAnalyticsEventConverter<LicensePlateRecognitionEvent>
    {
        private readonly CarResolver _carResolver;

        public LicensePlateRecognitionEventConverter(EndPoint endPoint, IMemoryCache cache, IStringLocalizer localizer, IPasswordProtectionService passwordProtectionService)
            : base(localizer)
        {
            _carResolver = new CarResolver(endPoint, cache, passwordProtectionService);
        }

        protected override async Task<NotificationEvent> ConvertOverride(string providerId,
            LicensePlateRecognitionEvent lpre, CancellationToken token)
        {
            var result = await CreateEvent(providerId, lpre);

            if (!string.IsNullOrEmpty(lpre.CarID))
            {
                // Owner details are read below with a null check, so a car the server does not
                // return still yields a message.
                var carInfo = await _carResolver.GetCarInfo(lpre.CarID, token);

                var groupsNames = new List<string>();

                foreach (var groupId in lpre.Groups)
                {
                    var carGroup = await _carResolver.GetCarGroup(groupId, token);

                    if (carGroup != null)
                    {
                        groupsNames.Add(carGroup.Name);
                    }
                    else
                    {
                        // Unresolved ids keep their place in the list as the unlocalized text
                        // "Unknown group".
                        groupsNames.Add("Unknown group");
                    }
                }

                var groupsValue = string.Join("; ", groupsNames);

                var ownerValue = carInfo?.Owner.GetFullName();

                // Both a missing car and an empty name fall back to the localized unknown-owner
                // text.
                var ownerName = string.IsNullOrEmpty(ownerValue)
                    ? Localizer["LicensePlateRecognitionUnknownOwner"]
                    : ownerValue;

                // E.g. groups resolving to "Staff" and to null give the detail list "Staff;
                // Unknown group".
                result.Message =
                    Localizer["LicensePlateRecognition", lpre.Number] +
                    " " +
                    $"( {Localizer["LicensePlateRecognitionDetail", ownerName, groupsValue]})";
            }
            else
            {
                // No car id means no server calls at all.
                result.Message = Localizer["LicensePlateRecognition", lpre.Number];
            }

            return result;
        }
    }
}
