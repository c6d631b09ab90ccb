// Stand-in for the NetVideo Analytics SDK (not available): analytics events and their images.
namespace NetVideo.Analytics.SDK;

/// <summary>An analytics event. Classes not known to this SDK arrive as this base type.</summary>
public class AnalyticsEvent
{
    public string Event { get; set; }
    public int ChannelID { get; set; }
    public DateTime Timestamp { get; set; }
    public string ObjectID { get; set; }
    /// <summary>Id of the object picture that follows the event as an <see cref="EventImage"/>; null if none.</summary>
    public string ImageID { get; set; }
    /// <summary>Id of the scene picture that follows the event as an <see cref="EventImage"/>; null if none.</summary>
    public string SceneID { get; set; }
    public EventData Object { get; set; }
    public EventData Scene { get; set; }
}

public class EventData
{
    public byte[] Content { get; set; }
    public string ContentType { get; set; }
    public static EventData Jpeg(byte[] content) => new() { Content = content, ContentType = "image/jpeg" };
    public static EventData Heatmap(byte[] content) => new() { Content = content, ContentType = "application/x-heatmap" };
}

/// <summary>A picture raised right after the event whose ImageID/SceneID it carries.</summary>
public class EventImage
{
    public string EventImageID { get; set; }
    public string EventSceneImageID { get; set; }
    public string MediaType { get; set; }
    public ArraySegment<byte> Data { get; set; }
}

public abstract class AbnormalEvent : AnalyticsEvent { }
public abstract class SpeedEvent : AbnormalEvent { public double Speed { get; set; } }
public abstract class LineEvent : AnalyticsEvent { public int LineID { get; set; } }
public abstract class AreaEvent : AnalyticsEvent { public int AreaID { get; set; } }
public abstract class ActivityEvent : AnalyticsEvent { public int ZoneID { get; set; } }

public class ActivityArchiveEvent : ActivityEvent { }
public class DeviceActivatedEvent : ActivityEvent { }
public class DeviceInactivatedEvent : ActivityEvent { }
public class ZoneActiveEvent : ActivityEvent { }
public class ZoneInactiveEvent : ActivityEvent { }
public class IntrusionEnteredEvent : AreaEvent { }
public class IntrusionExitedEvent : AreaEvent { }
public class LineCrossedInEvent : LineEvent { }
public class LineCrossedOutEvent : LineEvent { }
public class HighSpeedEvent : SpeedEvent { }
public class LowSpeedEvent : SpeedEvent { }
public class DefocusedEvent : AbnormalEvent { }
public class LightsOffEvent : AbnormalEvent { }
public class LightsOnEvent : AbnormalEvent { }
public class LossOfVideoEvent : AbnormalEvent { }
public class SceneChangedEvent : AbnormalEvent { }
public class WrongDirectionEvent : AbnormalEvent { }
public class CounterInEvent : AnalyticsEvent { }
public class CounterOutEvent : AnalyticsEvent { }
public class DarkenedEvent : AnalyticsEvent { }
public class FlashedEvent : AnalyticsEvent { }
public class FaceAppearedEvent : AnalyticsEvent { }
public class FaceDisappearedEvent : AnalyticsEvent { }
public class FaceHiddenEvent : AnalyticsEvent { }
public class FaceNotIdentifiedEvent : AnalyticsEvent { }
public class FireDetectedEvent : AnalyticsEvent { }
public class HumanAppearedEvent : AnalyticsEvent { }
public class HumanDetectedEvent : AnalyticsEvent { }
public class HumanDisappearedEvent : AnalyticsEvent { }
public class HumanInDangerEvent : AnalyticsEvent { }
public class LoudSoundDetectedEvent : AnalyticsEvent { }
public class MaxObjectViolatedEvent : AnalyticsEvent { }
public class MinObjectViolatedEvent : AnalyticsEvent { }
public class MotionDetectedEvent : AnalyticsEvent { }
public class NoFaceMaskEvent : AnalyticsEvent { }
public class ObjectAppearedEvent : AnalyticsEvent { }
public class ObjectDetectedEvent : AnalyticsEvent { }
public class ObjectDisappearedEvent : AnalyticsEvent { }
public class ObjectLeftEvent : AnalyticsEvent { }
public class ObjectRemovedEvent : AnalyticsEvent { }
public class ObstacleAppearedEvent : AnalyticsEvent { }
public class ObstacleDisappearedEvent : AnalyticsEvent { }
public class RealtimeHeatMapEvent : AnalyticsEvent { }
public class SmokeDetectedEvent : AnalyticsEvent { }
public class SmokingDetectedEvent : AnalyticsEvent { }

public class CodeRecognizedEvent : AnalyticsEvent
{
    public bool IsRecognized { get; set; }
    public string Text { get; set; }
}

public class FaceDetectedEvent : AnalyticsEvent { public FaceEstimation Estimation { get; set; } }

public class FaceEstimation
{
    public Gender Gender { get; set; }
    public double Age { get; set; }
    public Emotion Emotion { get; set; }
}

public class FaceIdentifiedEvent : AnalyticsEvent
{
    public string PersonID { get; set; }
    public string[] Groups { get; set; } = [];
}

public class LicensePlateRecognitionEvent : AnalyticsEvent
{
    public string CarID { get; set; }
    public string Number { get; set; }
    public string[] Groups { get; set; } = [];
}

public class WagonNumberRecognizedEvent : AnalyticsEvent
{
    public NumberRecognitionState State { get; set; }
    public string Number { get; set; }
}
