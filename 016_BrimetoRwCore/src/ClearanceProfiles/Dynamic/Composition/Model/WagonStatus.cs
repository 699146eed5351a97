/*
 * Placement states of a wagon: not placed, on the track, extrapolated, or left out of the simulation.
 */
namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model
{
    public enum WagonStatus
    {
        NotPlaced,
        OnTrack,
        Extrapolated,
        Exclude
    }
}
