/*
 * Finds a platform near a picked 3D point. The point is projected onto the track and a track-plane
 * frame is built from that projection and the platform orientation. Cloud points are cut out in a
 * box around the pick, flattened into that plane, and handed with a clone of `Geometry` to an ICP
 * fit. The finder owns the `Cloud` and releases it in `Dispose`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Sde;
using log4net;

namespace Brimeto.Rw.GedoScan2.Core.PlatformDetection
{
    public class PlatformFinder : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PlatformFinder));
        public PlatformGeometry Geometry { get; }
        private readonly Cloud _points;
        private readonly PlatformOrientation _orientation;
        private readonly BSplineTrack _track;

        public PlatformFinder(IMergeablePointSet[] points,
            PlatformGeometry geometry,
            PlatformOrientation orientation,
            BSplineTrack track)
        {
            // Each fit also gets its own `Clone()`, so fitting never works on the instance exposed
            // as `Geometry`.
            Geometry = geometry.Clone();
            _points = new Cloud(points);
            _orientation = orientation;
            _track = track;
        }

        public PlatformDetectionResult DetectPlatform(Point3D pickingresult)
        {
            // A pick that cannot be projected onto the track returns `NoRailGeometry` with no
            // projection or shape.
            if (!_track.TryProject(false, pickingresult, true, out var projection))
                return new PlatformDetectionResult(null, PlatFormDetectorIssue.NoRailGeometry, 0, null);

            var planeProjection = new TrackPlaneProjection(projection, _orientation);
            using (var filter = GetBoxFilter(pickingresult, planeProjection.System))
            {
                // `ToList()` materializes the lazy projection while the filter is still alive; the
                // filter is disposed at the end of this using block.
                var projectedScanPoints = ProjectedPoint(planeProjection, filter).ToList();

                Logger.InfoFormat("Trying to match Point clouds with {0} points in raster and {1} points in extracted box",
                    projectedScanPoints.Count, Geometry.RasterPoints().Count());

                // An empty box returns `InsufficientScanPoints`, keeping the projection but no
                // shape.
                if (!projectedScanPoints.Any())
                    return new PlatformDetectionResult(
                        planeProjection,
                        PlatFormDetectorIssue.InsufficientScanPoints,
                        0, null);

                var platformICPFit = new PlatformICPFit(projectedScanPoints, planeProjection, Geometry.Clone());
                return platformICPFit.FitPoint(pickingresult);
            }
        }

        private IEnumerable<Point2D> ProjectedPoint(TrackPlaneProjection projection, FilterByBox filter)
        {
            foreach (var pointArray in filter.EnumeratePoints3D(_points))
            foreach (var point in pointArray)
                yield return projection.GetProjectionToXY(point);
        }

        /// <summary>
        /// The box spans twice the geometry's diagonal along `Axis1` and `Axis3` and 0.1 along
        /// `Axis2`, centred on the pick. For bounds 3 × 4 the diagonal is 5, so the edges are 10,
        /// and the box runs ±5 along `Axis1` and `Axis3` and ±0.05 along `Axis2`.
        /// </summary>
        private FilterByBox GetBoxFilter(Point3D pickingresult, CoordinateSystem3D system)
        {
            var bounds = Geometry.GetSize();

            var geometryDiagonal = 2 * Math.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height);
            var lengthEdge = geometryDiagonal * system.Axis1;
            var depthEdge = .1 * system.Axis2;
            var widthEdge = geometryDiagonal * system.Axis3;

            // Subtracting half of the three edge vectors moves the corner so the pick sits at the
            // box centre.
            var offset = pickingresult - 0.5 * (lengthEdge + depthEdge + widthEdge);

            return SdeFactory.CreateFilterByBox(offset.ToArray(),
                lengthEdge.ToArray(),
                depthEdge.ToArray(),
                widthEdge.ToArray());
        }

        public void Dispose()
        {
            _points.Dispose();
        }
    }
}
