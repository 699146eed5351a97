/*
 * Outcome of averaging tracks.
 */
namespace Brimeto.Rw.Core.Track.Averaging
{
    /// <summary>
    /// Outcome of averaging tracks
    /// </summary>
    public enum BSplineTrackAveragingResult
    {
        Success = 0,
        NotEnoughSharedRange,
        InvalidTracks,
        DesignTrackAveragingNotAllowed,
        InvalidSettings,
        ReferenceGaugeOrCantBaseMismatch,
        TangentialDirectionTooDifferent,
        Cancelled,
    }
}
