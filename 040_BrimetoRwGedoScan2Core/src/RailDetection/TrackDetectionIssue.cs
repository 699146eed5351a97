namespace Brimeto.Rw.GedoScan2.Core.RailDetection
{
    public enum TrackDetectionIssue
    {
        None,
        NoPrimaryTrack,
        NoRailGeometry,
        NoScanPointsFound,
        NotPerpendicularToPrimaryTrack,
        TooCloseToPrimaryTrack,
        ConfidenceTooLow,
        UnknownError,
        NotDetectedAllTracksLost,
        POINTS_FLAT_ON_VECTOR_PLANE,
        // other spellings used by callers: a fit below the confidence threshold is unlikely; the
        // fit whose inclination lies outside the allowed twist is reported as UnknownError
        Unlikely = ConfidenceTooLow,
        NotDetectedOutOfBounds = UnknownError
    }
}
