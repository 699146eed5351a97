/*
 * Reduces a 2D scan profile to polylines in three steps. First it orders the points by their angle
 * around a fixed centre. Then it keeps only the point nearest the centre within each angular
 * section. Finally it chains the kept points into polylines. CreatePolyLinesAsync builds the
 * angle-sorted sequence, runs VectorizationFilter on a worker thread, and hands the kept points to
 * GreedyPolyLineCreation, which splits the chain wherever neighbours are too far apart. The
 * PointWithAngle record carries each point's angle and distance from the centre through all
 * stages.
 */
using System.Collections.Concurrent;
using Brimeto.Rw.Core.Utils.Progress;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Plugins;

namespace Brimeto.Rw.GedoScan2.Core.ScanPointsVectorization;

public sealed class AngularVectorization : IScanPointVectorization
{
    /// <summary>
    /// Every angle and distance is measured from this fixed point; a scan point at (0, 0) lies 0.78
    /// below it, at angle 0.
    /// </summary>
    private readonly Point2D _center = new(0, 0.78);

    /// <summary>
    /// Both maxDistance and angularResolution must be strictly positive; polyLineSeparationDistance
    /// is stored unchecked.
    /// </summary>
    public AngularVectorization(double maxDistance, double angularResolution, double polyLineSeparationDistance)
    {
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(maxDistance, 0);
        ArgumentOutOfRangeException.ThrowIfLessThanOrEqual(angularResolution, 0);
        MaxDistance = maxDistance;
        AngularResolution = angularResolution;
        PolyLineSeparationDistance = polyLineSeparationDistance;
    }

    public double MaxDistance { get; }

    public double AngularResolution { get; }

    public double PolyLineSeparationDistance { get;  }

    public async Task<IList<IPolyLine2D>> CreatePolyLinesAsync(IReadOnlyList<Point2D> points,
        IProgress<int> progressCallback, CancellationToken ct)
    {

        // The query is lazy: the parallel projection and sort only run when VectorizationFilter
        // enumerates it inside Task.Run, and OrderBy gives a single ascending-angle order after
        // the parallel Select.
        var pointsWithAngle = points
            .AsParallel()
            .Select(s => PointWithAngle.Create(s, _center))
            .OrderBy(o => o.AngleRad);

        var progress = new EnumeratorProgress(progressCallback, points.Count);

        // ToList materialises the kept points so GreedyPolyLineCreation can index them and compare
        // the first with the last.
        var outPoints = await Task.Run(() => VectorizationFilter(pointsWithAngle, progress, ct).ToList(), ct);

        // Squared so the gap test compares squared distances without a square root; a separation
        // of 0.05 gives 0.0025.
        var squaredLinePointDistance = PolyLineSeparationDistance * PolyLineSeparationDistance;
        return GreedyPolyLineCreation(outPoints, squaredLinePointDistance);
    }

    /// <summary>
    /// Walks the points in ascending angle and cuts them into sections at least AngularResolution
    /// wide, yielding from each section the point closest to the centre. The first point only sets
    /// where the first section starts. Points at or beyond MaxDistance are skipped entirely, so
    /// they neither close a section nor compete for the minimum.
    /// </summary>
    private IEnumerable<PointWithAngle> VectorizationFilter(IEnumerable<PointWithAngle> points,
        EnumeratorProgress progress, CancellationToken ct)
    {
        var angularResolution = AngularResolution;
        var maxDist = MaxDistance;

        var firstPoint = true;
        PointWithAngle? minPointInAngularSection = null;
        var remainingAngular = double.NaN;

        foreach (var point in points)
        {
            progress.Update();

            if (firstPoint)
            {
                firstPoint = false;
                remainingAngular = point.AngleRad;
            }
            else if (point.DistanceToCenter < maxDist)
            {
                if (minPointInAngularSection == null || point.DistanceToCenter < minPointInAngularSection.DistanceToCenter)
                {
                    minPointInAngularSection = point;
                }

                // The closing point is itself a candidate for the section it closes. For example,
                // with resolution 0.01 a section starting at 0.100 closes at the first point with
                // angle 0.110 or more, and the next section starts at that point's angle.
                if (point.AngleRad - remainingAngular >= angularResolution)
                {
                    yield return minPointInAngularSection;
                    remainingAngular = point.AngleRad;
                    minPointInAngularSection = null;

                    // Cancellation is only checked after a point is emitted, so a long run of
                    // points that emit nothing is not interrupted.
                    if (ct.IsCancellationRequested)
                    {
                        break;
                    }
                }
            }
        }

        if (minPointInAngularSection != null)
        {
            yield return minPointInAngularSection;
        }
    }

    /// <summary>
    /// Chains points in order and starts a new polyline whenever two consecutive points are farther
    /// apart than the threshold; an empty input yields an empty list.
    /// </summary>
    private static List<IPolyLine2D> GreedyPolyLineCreation(IList<PointWithAngle> items, double maxDistanceSq)
    {
        var polyLines = new List<IPolyLine2D>();

        if (items.Count == 0)
        {
            return polyLines;
        }

        var previousPoint = items[0].Point;
        var currentList = new List<Point2D> { previousPoint };

        for (var i = 1; i < items.Count; i++)
        {
            var currentPoint = items[i].Point;

            if (Point2D.SquaredDistance(previousPoint, currentPoint) > maxDistanceSq)
            {
                polyLines.Add(new PolyLine2D(currentList.ToArray()));
                currentList.Clear();
            }

            currentList.Add(currentPoint);
            previousPoint = currentPoint;
        }

        if (currentList.Count > 0)
        {
            polyLines.Add(new PolyLine2D(currentList.ToArray()));
        }

        // Angles wrap from +pi back to -pi. If the last and first kept points are close, the last
        // polyline is joined in front of the first, giving a single line across the wrap.
        if (polyLines.Count >= 2
            && Point2D.SquaredDistance(items[0].Point, items[^1].Point) <= maxDistanceSq)
        {
            var first = polyLines[0];
            var last = polyLines[^1];
            polyLines.RemoveAt(polyLines.Count - 1);
            polyLines[0] = new PolyLine2D(last.Points.Concat(first.Points).ToArray());
        }

        return polyLines;
    }

    internal record PointWithAngle(Point2D Point, double AngleRad, double DistanceToCenter)
    {
        internal static PointWithAngle Create(Point2D point, Point2D center)
        {
            var relativePositionToCenter = new Vector2D(center, point);
            // Atan2(X, -Y) measures from straight below the centre: relative (0, -1) gives 0, (1,
            // 0) gives pi/2, (-1, 0) gives -pi/2, and (0, 1) gives pi.
            var angleRad = Math.Atan2(relativePositionToCenter.X, -relativePositionToCenter.Y); //range -pi to pi
            var distance = relativePositionToCenter.Length();
            return new PointWithAngle(point, angleRad, distance);
        }
    }
}
