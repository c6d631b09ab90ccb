/*
 * Car records with internal setters, so outside code only reads them: a car with number, model and
 * owner, a detail form adding its groups, and a group with id and name.
 */
using System.Collections.Generic;

namespace NotificationService.AnalyticsEventProvider.Models
{
    public class CarModel
    {
        public string Id { get; internal set; }
        public string Number { get; internal set; }
        public string Model { get; internal set; }
        public PersonModel Owner { get; internal set; }
    }

    public class CarDetailModel: CarModel
    {
        public IReadOnlyList<CarGroupModel> Groups { get; internal set; }
    }

    public class CarGroupModel
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
    }
}
