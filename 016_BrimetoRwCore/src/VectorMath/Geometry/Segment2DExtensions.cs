/*
 * Splits a sequence of segments into runs that close on themselves. A first pass marks each
 * segment that has a later straight segment exactly reversed from it. A second pass starts at each
 * unmarked segment, finds the first later segment ending at its start point, and yields the
 * contiguous range between them, so a shape is only found when its segments are adjacent in input
 * order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    public static class Segment2DExtensions
    {
        /// <summary>
        /// Looks for segments with same distance between start and end point but on different point order.
        /// It will send an array of close shaped segments with said conditions.
        /// </summary>
        /// <param name="enumerable"></param>
        /// <returns></returns>
        public static IEnumerable<ISegment2D[]> EnumerateClosedShapes(this IEnumerable<ISegment2D> enumerable)
        {
            if(enumerable == null)
            {
                yield break;
            }

            // Copies the input once so both passes index the same snapshot.
            var pool = enumerable.ToArray();
            var n = pool.Length;
            var removed = new bool[n];

            for (var s1 = 0; s1 < n; ++s1)
            {
                var segment1 = pool[s1];

                for (var s2 = s1 + 1; s2 < n; ++s2)
                {
                    var segment2 = pool[s2];

                    var isSymmetric = SegmentsAreSymmetric(segment1, segment2);
                    if (isSymmetric)
                    {
                        // Only the earlier of a reversed pair is marked; the later one can still
                        // start or join a shape.
                        removed[s1] = true;
                        break;
                    }
                }
            }

            for (var s = 0; s < n; ++s)
            {
                if (removed[s])
                {
                    continue;
                }

                var startPoint = pool[s].StartPoint;

                for (var j = s + 1; j < n; ++j)
                {
                    var endPoint = pool[j].EndPoint;

                    // The negated test is true for zero and also for NaN, since any comparison
                    // with NaN is false. Example: [A->B, B->C, C->A] from s = 0 finds C->A ending
                    // at A and yields all three.
                    if (!(startPoint.SquaredDistance(endPoint) > 0))
                    {
                        yield return ExtractShapeGreedy(pool, s, j);
                        // Setting s to j makes the outer ++s continue just after the yielded
                        // range, so ranges never overlap.
                        s = j;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only segments whose SegmentType is 0 are compared, and the points must match exactly
        /// (squared distance zero), with no tolerance.
        /// </summary>
        private static bool SegmentsAreSymmetric(ISegment2D a, ISegment2D b)
        {
            if (a.SegmentType != 0 || b.SegmentType != 0)
            {
                return false;
            }

            if (!(a.StartPoint.SquaredDistance(b.EndPoint) <= 0))
            {
                return false;
            }

            return b.StartPoint.SquaredDistance(a.EndPoint) <= 0;
        }

        private static ISegment2D[] ExtractShapeGreedy(IList<ISegment2D> pool, int i, int j)
        {
            // Marked segments inside the range are still copied, since only the starting segment
            // is checked against removed.
            var shape = new ISegment2D[j - i + 1];
            
            for (var k = i; k <= j; ++k)
            {
                shape[k - i] = pool[k];
            }

            return shape;
        }
    }
}
