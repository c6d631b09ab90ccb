/*
 * Person group ID and name, settable only inside this assembly.
 */
namespace NotificationService.AnalyticsEventProvider.Models
{
    public class PersonGroupModel
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
    }
}
