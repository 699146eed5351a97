/*
 * Outcome of assessing an IMU data connection: Unknown, Valid, or the reason it was rejected.
 */
namespace Brimeto.Rw.Core.Devices.IMU.Merge.Connection
{
    public enum ImuDataConnectionQuality
    {
        Unknown,
        Valid,
        TooFarAway,
        TooMuchOverlap,
        DirectionMissMatch,
        LateralError,
        VerticalError,
        ConnectionAlreadyUsed,
        ConnectedToLeftOverSegment,
        ConnectedSegmentAlsoLeftOver,
        MultiConnectionForOneSegment,
    }
}
