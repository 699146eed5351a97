/*
 * Maps 3D points into track-relative lateral, height and local chainage values. It precomputes one
 * inverse affine transform per sampled track location. For each point it applies the transform of
 * the sample whose track center lies nearest. The two constructors differ only in how samples are
 * chosen: linearized knots between two internal stations, or parametric knots the caller supplies.
 * Each point uses its nearest sample's frame without interpolation, so accuracy depends on how
 * densely the track is sampled.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Trees;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.InversePointCloudTransform
{
    /// <summary>
    /// Caches inverse transforms for millions of repeated transformations along a track.
    /// </summary>
    public class InverseAffineTransformCache
    {
        /// <summary>
        /// Indexed by the integer payload stored in _kdTree; both are filled in the same loop, so
        /// index i always refers to the same sample in each.
        /// </summary>
        private readonly AffineTransform3D[] _transforms;
        /// <summary>
        /// A three-dimensional tree over the sampled track center positions.
        /// </summary>
        private readonly BalancedKdTree<int> _kdTree;

        /// <summary>
        /// Precalculates the inverse transforms between the two given chainage of the track
        /// </summary>
        /// <param name="track">evaluate this track</param>
        /// <param name="internalStartStation">evaluate start at this station (internal track chainage)</param>
        /// <param name="internalEndStation">evaluate end at this station (internal track chainage)</param>
        public InverseAffineTransformCache(BSplineTrack track, double internalStartStation, double internalEndStation)
        {
            if (track == null) throw new ArgumentNullException();
            // Start must lie strictly before end; equal stations throw.
            if (internalStartStation >= internalEndStation)
                throw new ArgumentException($"invalid chainage values: from {internalStartStation} to {internalEndStation}");
            if (internalStartStation < track.InternalBeginStation)
                throw new ArgumentOutOfRangeException($"start chainage out of range: {internalStartStation} is less than track start {track.InternalBeginStation}");
            if (internalEndStation > track.InternalEndStation)
                throw new ArgumentOutOfRangeException($"end chainage out of range: {internalEndStation} is greater than track end {track.InternalEndStation}");

            var trackInfoFrom = track.EvaluateAtInternalStation(internalStartStation);
            var trackInfoTo = track.EvaluateAtInternalStation(internalEndStation);
            double startParametric = trackInfoFrom.ParametricSplineLocation;
            double endParametric = trackInfoTo.ParametricSplineLocation;
            // Local stations are clamped to the track's local range, independent of the
            // internal-station checks above.
            LocalStartStation = Math.Max(trackInfoFrom.LocalStation, track.LocalBeginStation);
            LocalEndStation = Math.Min(trackInfoTo.LocalStation, track.LocalEndStation);

            // Throws unless the spline parameter strictly increases from start to end.
            if (startParametric >= endParametric)
                throw new ArgumentException();

            // These knot parameters become the sample points, and their count sets the cache size.
            var knotValues = track.LocalTrack.ComputeLinearizedKnotValues(LinearizationMode.Exact, startParametric, endParametric);

            var numberOfCachedTransforms = knotValues.Length;
            var nodeData = new NodeData<int>[numberOfCachedTransforms];
            _transforms = new AffineTransform3D[numberOfCachedTransforms];
            for (int i = 0; i < numberOfCachedTransforms; i++)
            {
                var trackInfo = track.EvaluateAtParametric(knotValues[i]);
                // Payload i ties this tree node to _transforms[i].
                nodeData[i] = new NodeData<int>(trackInfo.TrackCenter.ToArray(), i);
                _transforms[i] = CreateInverseTransform(trackInfo);
            }

            _kdTree = new BalancedKdTree<int>(nodeData, 3);
        }
        
        /// <summary>
        /// Uses the given parametric knots directly as sample points; at least two are needed.
        /// </summary>
        public InverseAffineTransformCache(BSplineTrack track, double[] relevantKnots)
        {
            if (track == null || relevantKnots == null) throw new ArgumentNullException();
            int size = relevantKnots.Length;
            if (size < 2)
                throw new ArgumentException("not enough knot values: " + size);

            // The first and last knots alone set the reported local station range.
            LocalStartStation = track.EvaluateAtParametric(relevantKnots[0]).LocalStation;
            LocalEndStation = track.EvaluateAtParametric(relevantKnots[size - 1]).LocalStation;

            var nodeData = new NodeData<int>[size];
            _transforms = new AffineTransform3D[size];
            for (int i = 0; i < size; i++)
            {
                double param = relevantKnots[i];
                var trackInfo = track.EvaluateAtParametric(param);
                nodeData[i] = new NodeData<int>(trackInfo.TrackCenter.ToArray(), i);
                _transforms[i] = CreateInverseTransform(trackInfo);
            }

            _kdTree = new BalancedKdTree<int>(nodeData, 3);
        }

        public double LocalStartStation { get; private set; }
        public double LocalEndStation { get; private set; }

        /// <summary>
        /// Finds the nearest sampled track center and applies its inverse transform, reading X as
        /// lateral, Z as height and Y as chainage. Example: a sample at local station 100 with
        /// center (5,0,0) and right, forward and up along x, y and z maps point (5.5,0.2,1.2) to
        /// lateral 0.5, height 1.2 and chainage 100.2. Points beyond either end use the end
        /// sample's frame, and the result is not checked against LocalStartStation or
        /// LocalEndStation.
        /// </summary>
        public Point2DWithLocalChainage Transform(Point3D point)
        {
            int index = _kdTree.NearestNeighbor(point.ToArray());
            var transformed = _transforms[index] * point;
            double lateral = transformed.X;
            double height = transformed.Z;
            double localStation = transformed.Y;
            return new Point2DWithLocalChainage(lateral, height, localStation);
        }

        static AffineTransform3D CreateInverseTransform(ITrackInfo trackInfo)
        {
            // inverse transform is the inverted composition of
            // 1. translation to track origin
            // 2. rotation
            // 3. trim position to station

            var at1 = new AffineTransform3D(-(Vector3D)trackInfo.TrackCenter);

            // transposed to invert rotation matrix
            var ex = trackInfo.DirectionRight;
            var ey = trackInfo.DirectionForward;
            var ez = trackInfo.DirectionUpwards;
            var rotation = new Matrix3D(
                ex.X, ex.Y, ex.Z,
                ey.X, ey.Y, ey.Z,
                ez.X, ez.Y, ez.Z);
            
            // Adding the sample's local station along Y turns the output Y into a chainage rather
            // than a forward offset from the sample.
            var translation = new Vector3D(0, trackInfo.LocalStation, 0);
            // at1 is applied first, so the point is shifted to the track center before it is
            // rotated into the right, forward and up frame.
            return new AffineTransform3D(rotation, translation) * at1;
        }

        /// <summary>
        /// Compiled only in DEBUG builds. Checks that points along the forward direction near a
        /// sample map onto the Y axis, with Y equal to their offset, within 0.001.
        /// </summary>
        [Conditional("DEBUG")]
        static void DebugModeAssertTrackcenterOnYAxis(ITrackInfo trackInfo, AffineTransform3D at1, Matrix3D rotation)
        {
            // assertion debug mode
            for (double x = -1; x <= 1; x += 0.25)
            {
                Point3D center = trackInfo.TrackCenter + x * trackInfo.DirectionForward;
                Point3D withTranslate = at1 * center;
                Point3D withRot = rotation * withTranslate;
                if (Math.Abs(withRot.X) > 0.001)
                    throw new InvalidOperationException();
                if (Math.Abs(withRot.Z) > 0.001)
                    throw new InvalidOperationException();
                if (Math.Abs(withRot.Y - x) > 0.001)
                    throw new InvalidOperationException();
            }
        }
    }
}
