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
        UnknownError
    }
}
