/*
 * Placement states of a wagon: not placed, on the track, or extrapolated.
 */
namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model
{
    public enum WagonStatus
    {
        NotPlaced,
        OnTrack,
        Extrapolated
    }
}
