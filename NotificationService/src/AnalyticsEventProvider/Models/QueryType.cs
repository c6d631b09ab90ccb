/*
 * Lists the kinds of lookup a query can ask for, from endpoints and channels to cars, groups and
 * zones.
 */
namespace NotificationService.AnalyticsEventProvider.Models
{
    public enum QueryType
    {
        EndPoints,
        Channels,
        Persones,
        PersonesGroups,
        Cars,
        CarsGroups,
        FindNumber,
        CrossingLines,
        IntrusionAreas,
        ActivityZones
    }
}
