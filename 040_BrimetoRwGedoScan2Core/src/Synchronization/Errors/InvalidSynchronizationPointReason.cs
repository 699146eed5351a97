/*
 * Why a synchronization point is invalid, from an unset track or missing reference points to
 * out-of-range values or duplicates.
 */
namespace Brimeto.Rw.GedoScan2.Core.Synchronization.Errors
{
    public enum InvalidSynchronizationPointReason
    {
        TrackNotSet,
        NoReferencePointsFound,
        MissingReferencePoint,
        ChainageOutOfRange,
        ReferencePointOutOfRange,
        DuplicateSynchronizationPoint,
        DuplicateSynchronizationLocation,
        NotMatched,
        HasZeroLength
    }
}
