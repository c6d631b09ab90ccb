/*
 * Person record with an ID and name parts. The setters are internal, so only this assembly can
 * fill it.
 */
namespace NotificationService.AnalyticsEventProvider.Models
{
    public class PersonModel
    {
        public string Id { get; internal set; }
        public string FirstName { get; internal set; }
        public string LastName { get; internal set; }
        public string MiddleName { get; internal set; }
        public string FullName { get; internal set; }
    }
}
