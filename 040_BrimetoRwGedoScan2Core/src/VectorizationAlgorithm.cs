/*
 * Chooses radial or Delaunay vectorization; numbering starts at one, so zero matches neither.
 */
namespace Brimeto.Rw.GedoScan2.Core
{
    public enum VectorizationAlgorithm
    {
        Radial = 1,
        Delaunay = 2,
        // other spelling used by callers: the radial (angular) ray casting
        RayTracing = Radial
    }
}
