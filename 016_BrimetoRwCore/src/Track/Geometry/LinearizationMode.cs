/*
 * How a track is linearized.
 */
namespace Brimeto.Rw.Core.Track.Geometry
{
    /// <summary>
    /// How a track is linearized
    /// </summary>
    public enum LinearizationMode
    {
        Simple = 0,
        HighPrecision,
        ConsiderInclination,
        EquidistantByKnot,
        PerDegree,
        Parametric,
        Geometric,
        SameLengthInAllPaths,
        Adaptive,
        Exact,
    }
}
