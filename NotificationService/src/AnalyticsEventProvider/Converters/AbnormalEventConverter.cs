/*
 * Gives converters of abnormal events a shared base with no extra behaviour, so their messages
 * come from the common converter's resource key.
 */
using Microsoft.Extensions.Localization;
using NetVideo.Analytics.SDK;

namespace NotificationService.AnalyticsEventProvider.Converters
{
    internal abstract class AbnormalEventConverter<T> : CommonEventConverter<T>
        where T : AbnormalEvent
    {
        protected AbnormalEventConverter(string resourceId, IStringLocalizer localizer) : base(resourceId, localizer)
        {
        }
    }
}
