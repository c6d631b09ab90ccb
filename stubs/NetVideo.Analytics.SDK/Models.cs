// Stand-in for the NetVideo Analytics SDK (not available): request parameters and server data models.
using System.Text.Json.Serialization;

namespace NetVideo.Analytics.SDK;

public class ServerUser(string login, string password)
{
    public string Login { get; } = login;
    public string Password { get; } = password;
}

public class RequestParameters
{
    public Uri ServerAddress { get; set; }
    public ServerUser User { get; set; }
    /// <summary>Request timeout; zero or negative means none.</summary>
    public TimeSpan Timeout { get; set; }
}

public class FindCarByNumberRequest { public string Number { get; set; } }

public class ServerStatus
{
    public string Name { get; set; }
    public string Version { get; set; }
}

public class AnalyticsChannelInfo
{
    public int Index { get; set; }
    public string Name { get; set; }
    public bool IsEnabled { get; set; }
    public AnalyticsDetectorType[] Detectors { get; set; } = [];
}

public class AnalyticsChannel : AnalyticsChannelInfo { public ChannelAnalytics Analytics { get; set; } = new(); }

public class ChannelAnalytics { public List<DetectorSettings> Detectors { get; set; } = []; }

/// <summary>Detector configuration; in JSON the "Kind" property names the concrete type.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "Kind")]
[JsonDerivedType(typeof(IntrusionDetectorSettings), "Intrusion")]
[JsonDerivedType(typeof(CrossLineDetectorSettings), "CrossLine")]
[JsonDerivedType(typeof(BaseActivityDetectorSettings), "Activity")]
public abstract class DetectorSettings { }

public class IntrusionDetectorSettings : DetectorSettings { public List<DetectorRegion> Areas { get; set; } = []; }
public class CrossLineDetectorSettings : DetectorSettings { public List<DetectorRegion> Lines { get; set; } = []; }
public class BaseActivityDetectorSettings : DetectorSettings { public List<DetectorRegion> Areas { get; set; } = []; }

/// <summary>One configured area, zone or line of a detector.</summary>
public class DetectorRegion
{
    public int ID { get; set; }
    public string Name { get; set; }
}

public class PersonData
{
    public string PersonID { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
}

public class PersonGroup
{
    public string ID { get; set; }
    public string Name { get; set; }
}

public class CarGroup
{
    public string ID { get; set; }
    public string Name { get; set; }
}

public class CarOwner
{
    public string ID { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
}

public class CarBrandModel
{
    public string Brand { get; set; }
    public string Model { get; set; }
}

public class GetCarProperties
{
    public string ID { get; set; }
    public string Number { get; set; }
    public CarBrandModel Model { get; set; }
    public CarOwner Owner { get; set; }
    public List<CarGroup> Groups { get; set; } = [];
}

/// <summary>Which events (and pictures) an event stream delivers, per channel.</summary>
public class EventsStreamFilter { public List<ChannelFilter> ChannelFilters { get; set; } }

public class ChannelFilter
{
    public int ChannelID { get; set; }
    public List<FilterEventSettings> Events { get; set; }
}

public class FilterEventSettings
{
    public EventType EventType { get; set; }
    public bool IncludeObjectPicture { get; set; }
    public bool IncludeScenePicture { get; set; }
}
