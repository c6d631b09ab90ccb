/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
namespace NotificationService.AnalyticsEventProvider
{
    public class Messages
    {
        public Messages()
        {

        }
    }
}
