/*
 * Binds NoFaceMaskEvent to CommonEventConverter with the name "NoFaceMask" and the localizer; the
 * base does all conversion.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    class NoFaceMaskDetectedEventConverter : CommonEventConverter<NoFaceMaskEvent>
    {
        public NoFaceMaskDetectedEventConverter(IStringLocalizer localizer) : base("NoFaceMask", localizer)
        {
        }
    }
}
