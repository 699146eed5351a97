/*
 * Finds a checkerboard target near a point the user picked. Points in a thin box around the pick
 * are read from the scanner clouds, points off the plane fitted close to the pick are dropped, and
 * a density-tuned DBSCAN keeps the cluster at the pick. The remaining points go to the
 * checkerboard detector. On success, the detector's center, axes and reflection levels are packed
 * into a CheckerBoard2 together with the configured side length, target height and thickness, and
 * each stage can stop early with a failure state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Brimeto.Rw.Core.Clustering;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.PatternMatching.Checkerboard;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core.CheckerboardFinder;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Core.CheckerBoardFinder;

/// <summary>
///     Detects checkerboard markers in scanner point clouds
/// </summary>
public class CheckerBoardFinder
{
    private static readonly ILog Logger = LogManager.GetLogger("CheckerBoardFinder");

    /// <summary>
    /// Fewer extracted points than this are reported as a data retrieval failure before any fitting
    /// is tried.
    /// </summary>
    private const int MinPointCount = 30;
    private const bool IsDiagonal = true;
    /// <summary>
    /// Points whose offset from the initial plane, measured along its normal, exceeds this value in
    /// metres are removed as outliers.
    /// </summary>
    private const double MinWallRadius = 0.030;


    private readonly double _sideLength;
    private readonly double _targetHeight;
    private readonly double _targetThickness;

    public CheckerBoardFinder(
        double checkerboardSideLength,
        double targetHeight,
        double targetThickness)
    {
        _sideLength = checkerboardSideLength;
        _targetHeight = targetHeight;
        _targetThickness = targetThickness;
    }

    /// <summary>
    ///     Attempts to discover checkerboards nearest to the user specified point
    ///     by utilizing the pointclouds recorded by the rail scanner
    /// </summary>
    /// <param name="pickedPoint">the user selected position</param>
    /// <param name="viewpoint">the camera position</param>
    /// <param name="pointSets">pointclouds to search for checkerboards</param>
    /// <param name="result">the checkerboard if the state indicates success</param>
    /// <returns>operation result</returns>
    public CheckerBoardDetectorResult TryGetCheckerBoard(Point3D pickedPoint, Point3D viewpoint, IMergeablePointSet[] pointSets, out CheckerBoard2? result)
    {
        // first, find points roughly around the user selection
        // a) extract point cloud data to point array
        var points = ExtractRelevantPoints(pickedPoint, viewpoint, pointSets);

        // b) data verification
        if (points == null || points.Count < MinPointCount)
        {
            result = null;
            return CheckerBoardDetectorResult.ScannerDataRetrievalFailed;
        }

        // c) remove outliers
        if (!TryFilterScanPoints(points, pickedPoint))
        {
            result = null;
            return CheckerBoardDetectorResult.TooManyOutliers;
        }

        // d) run checker board detection
        var detector = new CheckerboardDetector(points, _sideLength, IsDiagonal);
        detector.RunDetection();

        // result is cleared first so it stays null whenever the detector state has no result.
        result = null;
        if (detector.State.HasResult())
        {
            // get result vectors
            detector.GetCheckerBoardVectors(viewpoint, out var ri, out var up, out var no);

            // translate CheckerBoardDetector instance into Checkerboard2 data object
            result = new CheckerBoard2(_sideLength, IsDiagonal, _targetHeight, _targetThickness, detector.CheckerBoardCenter, no, ri, up, detector.PointCount, detector.Correspondence, detector.ReflectionLow, detector.ReflectionThreshold, detector.ReflectionHigh);
        }

        // The detector state is returned in every case, so the caller reads success or the kind of
        // failure from it.
        return detector.State;
    }

    private static bool TryFilterScanPoints(List<ScanPoint3D> points, Point3D pickedPoint)
    {
        Vector3D normal;
        Point3D center;

        // create primary plane based on all points inside main filter region independent from verticality
        var pointCloud = points.Select(s => s.Point).Where(w => w.SquaredDistance(pickedPoint) <= 0.0009).ToList();
        if (!Plane3D.TryFitPlaneTo3DPoints(pointCloud, out center, out normal, out _, out _, out var q))
        {
            return false;
        }

        // get rid of straight outliers, i.e. points not residing on initial plane
        var r = points.RemoveAll(sp => Math.Abs(normal.DotProduct(new Vector3D(center, sp.Point))) > MinWallRadius);
        if (points.Count == 0)
        {
            return false;
        }

        Logger.DebugFormat("Use initial plane (n={0} q={1:F1}) to ignore {2}/{3} points", pointCloud.Count, q, r, points.Count);

        // start point at the user selection
        var startPoint = new ScanPoint3D(pickedPoint, ushort.MaxValue);

        double SquareMetric(ScanPoint3D s, ScanPoint3D t)
        {
            return Point3D.SquaredDistance(s.Point, t.Point);
        }

        // using squared values because computation is simpler
        const double eps = 1e-4; // squared neighborhood radius (10mm)

        // count neighborhood points
        var nMax = Dbscan<ScanPoint3D>.CountNeighborsAt(startPoint, eps, SquareMetric, points);

        // adjust cluster parameters to the neighborhood density
        var minPts = nMax * 3 / 5; // 60%

        // Too sparse for clustering; the plane-filtered points are kept and the method still
        // reports success.
        if (minPts <= 5)
        {
            // cancel optimization because the number of points is too low
            Logger.WarnFormat("DBSCAN clustering (eps={0} minpts={1}[{2}]) cancelled, too low density", Math.Sqrt(eps), minPts, nMax);
            return true;
        }

        if (minPts > 150)
        {
            // cancel optimization because the number of points is too high
            Logger.WarnFormat("DBSCAN clustering (eps={0} minpts={1}[{2}]) cancelled, too high density", Math.Sqrt(eps), minPts, nMax);
            return true;
        }

        // use dbscan with optimized settings based on neighborhood density as calculated above
        var clusters = new Dbscan<ScanPoint3D>(eps, SquareMetric, minPts, points);

        // take the cluster containing the user selection
        var newpoints = clusters.EnumerateClusterAt(startPoint).ToList();
        // The pick's cluster must hold at least as many points as the 30 mm plane-fit set;
        // otherwise the plane-filtered points are kept and the method still succeeds.
        if (newpoints.Count < pointCloud.Count)
        {
            // too few points in the cluster, keep the input points
            Logger.WarnFormat("DBSCAN clustering (eps²={0} minpts={1}[{2}]) failed, only {3} points match (bad distribution)", eps, minPts, nMax, newpoints.Count);
            return true;
        }

        // replace input collection with filtered elements
        var n = points.Count;
        // The caller's list is replaced in place because TryGetCheckerBoard passes that same list
        // on to the detector.
        points.Clear();
        points.AddRange(newpoints);

        Logger.DebugFormat("Use DBSCAN clustering (eps²={0} minpts={1}[{2}]) to ignore {3}/{4} points", eps, minPts, nMax, n - points.Count, n);

        return true;
    }

    /// <summary>
    /// Streams the box-filtered points chunk by chunk into one list; the using declarations release
    /// the iterator, filter and cloud when the method returns.
    /// </summary>
    private List<ScanPoint3D> ExtractRelevantPoints(Point3D pickedPoint, Point3D viewpoint, IEnumerable<IMergeablePointSet> pointSets)
    {
        var points = new List<ScanPoint3D>();

        // create cloud from the point sets
        using var cloud = new Cloud(pointSets, null);

        // first, box filter around the user selection
        using var filter = GetBoxFilter(pickedPoint, viewpoint);

        // second, process the search
        using var iter = new FilterByBoxIterator<ScanPoint3D>(filter, cloud, p => new ScanPoint3D(p.X, p.Y, p.Z, (ushort)(p.Luminance << 8)));
        // The projection moves each luminance value into the upper byte of the 16-bit intensity,
        // and the ushort cast drops any bits beyond 16.
        foreach (var mem in iter.EnumerateChunks())
        {
            points.AddRange(mem);
        }

        return points;
    }

    private FilterByBox GetBoxFilter(Point3D pickedPoint, Point3D viewpoint)
    {
        // set up box size
        var locx = new Vector3D(viewpoint, pickedPoint).Normalize();
        var locz = Vector3D.ZAxis;
        var locy = Vector3D.CrossProduct(locx, locz).Normalize();

        // The box is twice the side length wide and high but only 0.06 m deep along the view. E.g.
        // a 0.2 m board gives a 0.4 × 0.4 × 0.06 m box, and shifting its start back by half of
        // each edge centers it on the pick.
        var boxYdim = 2.0 * _sideLength * locy;
        var boxZdim = 2.0 * _sideLength * locz;
        var boxXdim = 0.06 * locx;

        //  box is centered at the user selected position 
        var boxStart = pickedPoint - 0.5 * (boxYdim + boxXdim + boxZdim);

        // filter criteria by using the specified box dimensions
        return SdeFactory.CreateFilterByBox(boxStart.ToArray(), boxYdim.ToArray(), boxXdim.ToArray(), boxZdim.ToArray());
    }
}
