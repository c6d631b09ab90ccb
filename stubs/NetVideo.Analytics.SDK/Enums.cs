// Stand-in for the NetVideo Analytics SDK (not available): enums used by the notification service.
using System.ComponentModel;

namespace NetVideo.Analytics.SDK;

/// <summary>Event and subscription types. The last line holds the Event strings of the filtered events.</summary>
public enum EventType
{
    Motion, ObjectLeft, ObjectRemoved, CrossLine, DvpCrossingLine, Intrusion, DvpFenceCrossing, Face,
    FaceClassifier, HeatMap, DvpHeatmap, Sabotage, Tampering, DvpTampering, Counter, DvpPeopleCounter, Fire,
    Smoke, Speed, DvpSpeed, DvpOverSpeed, LoudSound, FaceRecognition, DvpFaceRecognition, HiddenFace,
    LicensePlateRecognition, DvpStoppedVehicle, Human, DvpPeople, DvpCrowd, DvpQueue, DvpStoppedHuman, Object,
    DvpObject, DvpVehicleNearCurb, DvpPresenceOnZoneBegin, DvpMultiZone, DvpOnZone, DvpStartOrStopDevice,
    DvpStartDevice, DvpPersonControlSystem, DvpZoneControlSystem, QRCode, SmokingSystem, FacesDetected,
    SilhouetteDetection, HeadDetection, CrowdDetectorBegin, CrowdDetectorEnd, OutOfFocusDetectionBegin,
    OutOfFocusDetectionEnd, LicensePlateDetection, CarArriveRecognition, ReceivablesCheckBegin,
    ReceivablesCheckEnd, IntrusionDetection, IntrusionDetectionBegin, IntrusionDetectionEnd, MaskDetectionBegin,
    MaskDetectionEnd, ObjectFound, VideoDiagnosticsStatus, MotionDetection, MotionDetectionBegin,
    MotionDetectionEnd, ArmedPersonDetection, ActivityDetectionBegin, ActivityDetectionEnd,
    IllegalVehicleParking, CarStopped, PresenceEstimatorStatus, CrossLineDetection, CrossLineDetectionBegin,
    CrossLineDetectionEnd, PersonIdentifyStateEvent, ExitPersonStateEvent, LineCrossDetection,
    LineCrossDetectionBegin, LineCrossDetectionEnd, MinAreaDetection, MinAreaDetectionBegin, MinAreaDetectionEnd,
    PeopleCountingLineEntered, PeopleCountingLineExited, CarIllegalSentOut, CarBlackRecognition,
    CarWhiteRecognition, CarExitRecognition, DatabaseInformation, DatabaseData,
    IntrusionEntered, IntrusionExited, LineCrossedIn, LineCrossedOut, ZoneActive, ZoneInactive, FaceIdentified
}

public enum AnalyticsDetectorType
{
    [Description("Face detection")] Faceness,
    [Description("Silhouette detection")] SilhouetteDetection,
    [Description("Head detection")] HeadDetection,
    [Description("Crowd detection")] CrowdDetection,
    [Description("Out of focus detection")] OutOfFocusDetection,
    [Description("License plate recognition")] LicensePlateRecognition,
    [Description("Receivables check")] ReceivablesCheck,
    [Description("Intrusion detection")] IntrusionDetection,
    [Description("Face mask detection")] MaskDetection,
    [Description("Object search")] FindObject,
    [Description("Video diagnostics")] VideoDiagnostics,
    [Description("Motion detection")] MotionDetection,
    [Description("Armed person detection")] ArmedPersonDetection,
    [Description("Activity detection")] ActivityDetection,
    [Description("Illegal parking detection")] IllegalParkingDetection,
    [Description("Stopped car detection")] CarStopDetection,
    [Description("Presence estimation")] PresenceEstimator,
    [Description("Line crossing detection")] CrossLineDetection,
    [Description("Person identification")] PersonIdentification,
    [Description("Line cross detection")] LineCrossDetection,
    [Description("Minimum area detection")] MinAreaDetection,
    [Description("People counting")] PeopleCounting,
    [Description("Illegal car exit detection")] CarIllegalExitDetection,
    [Description("Black list car recognition")] CarBlackListRecognition,
    [Description("White list car recognition")] CarWhiteListRecognition,
    [Description("Car exit detection")] CarExitDetection,
}

public enum Emotion { Neutral, Happy, Angry, Sad, Surprise, Unknown }

public enum Gender { Male, Female, Unknown }

public enum NumberRecognitionState { Recognized, Unrecognized }
