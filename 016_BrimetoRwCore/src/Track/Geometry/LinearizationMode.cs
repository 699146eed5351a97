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

        // Other names callers use: the knot values alone, the knots split where the inclination
        // changes, or also where neighbouring knots lie far apart.
        EquidistantByKnot = Simple,
        Parametric = Simple,
        PerDegree = ConsiderInclination,
        Geometric = HighPrecision,
        SameLengthInAllPaths = HighPrecision,
        Adaptive = HighPrecision,
        Exact = HighPrecision,
    }
}
