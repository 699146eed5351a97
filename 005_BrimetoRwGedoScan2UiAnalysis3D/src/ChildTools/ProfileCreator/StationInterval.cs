/*
 * Describes the stretch of track covered by one profile slice. The constructor checks its inputs,
 * clamps the window of station ± half thickness to the track ends and samples adaptive spline
 * knots across it. Those knots feed both the oriented bounding box and the inverse transform
 * cache, and each of these is built on first use and then kept.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core.InversePointCloudTransform;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator
{
    public sealed class StationInterval
    {
        private readonly double[] _relevantParametricKnots;
        private readonly Bounds2D _bounds2D;
        private OrientedBoundingBox3D? _obb;
        private InverseAffineTransformCache? _inverseAffineTransformCache;

        public StationInterval(
            IAnalysis3D analysis,
            BSplineTrack track,
            double internalStation,
            double halfProfileThickness,
            Bounds2D bounds)
        {
            if (track == null)
            {
                throw new ArgumentNullException(nameof(track));
            }

            // A station the track cannot evaluate is rejected before the thickness is checked.
            if (!track.TryEvaluateAtInternalStation(internalStation, out var info))
            {
                throw new ArgumentOutOfRangeException(nameof(internalStation));
            }

            if (halfProfileThickness < 0d)
            {
                throw new ArgumentOutOfRangeException(nameof(halfProfileThickness));
            }

            Track = track;
            TrackInfo = info;
            // Clamping keeps the window on the track: station 5 with half thickness 10 and track
            // begin 0 gives a left edge of 0, not -5, so the slice is thinner on that side.
            var leftDelta = Math.Max(TrackInfo.LocalStation - halfProfileThickness, track.LocalBeginStation);
            var rightDelta = Math.Min(TrackInfo.LocalStation + halfProfileThickness, track.LocalEndStation);
            var left = track.EvaluateAtLocalStation(leftDelta);
            var right = track.EvaluateAtLocalStation(rightDelta);
            // The knots run from the left edge to the right edge; StartParametric and
            // EndParametric read the first and last of them.
            _relevantParametricKnots = track.LocalTrack.ComputeLinearizedKnotValues(LinearizationMode.Adaptive,
                left.ParametricSplineLocation,
                right.ParametricSplineLocation);

            HalfProfileThickness = halfProfileThickness;
            InternalStartStation = left.InternalStation;
            InternalEndStation = right.InternalStation;
            _bounds2D = bounds;
            Analysis = analysis;
        }

        public IAnalysis3D Analysis { get; }

        public BSplineTrack Track { get; }

        public double HalfProfileThickness { get; }

        public double StartParametric => _relevantParametricKnots[0];

        public double EndParametric => _relevantParametricKnots[^1];

        public ITrackInfo TrackInfo { get; }

        public double InternalStartStation { get; }

        public double InternalEndStation { get; }

        public OrientedBoundingBox3D OrientedBoundingBox
        {
            get
            {
                // Built once from the knots and the 2D bounds given to the constructor; later
                // reads return the same instance.
                return _obb ?? (_obb = OrientedBoundingBox3D.Create(Track, _relevantParametricKnots, _bounds2D));
            }
        }

        public InverseAffineTransformCache InverseAffineTransformCache
        {
            get
            {
                return _inverseAffineTransformCache ??= new InverseAffineTransformCache(Track, _relevantParametricKnots);
            }
        }
    }
}
