/*
 * A 2D target whose areas reflect differently (such as a checkerboard), matched against scan
 * points by IterativeClosestShape2D.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.PatternMatching.ColoredShapes
{
    public interface IColoredShape2D
    {
        /// <summary>
        /// The point of the shape closest to <paramref name="p"/> whose colour matches the
        /// reflection value, with the weight and correspondence of that match.
        /// </summary>
        Point2D GetClosestPointOfMatchingIntensity(Point2D p, ushort reflection, out double weight, out double correspondence);
    }
}
