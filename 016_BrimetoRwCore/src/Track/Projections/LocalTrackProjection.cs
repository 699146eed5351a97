/*
 * Projects points onto the reference spline of a local track and returns the matching track
 * information. One of two BSplineProjection objects does the projection, a horizontal one or a 3D
 * one, each built lazily on first use and rebuilt after ProjectionPrecision changes. The spline
 * parameter it returns is converted to a local station, optionally refined by the track's design
 * projection correction, and then evaluated or extrapolated on the track.
 */
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Track.Projections
{
    /// <summary>
    /// Performs projections of 2D/3D points onto a local track.
    /// </summary>
    public class LocalTrackProjection
    {
        /// <summary>
        /// The default precision of the projection.
        /// </summary>
        public const double DefaultProjectionPrecision = 1e-5;

        /// <summary>
        /// Default precision of the kd-tree for projection.
        /// </summary>
        public const double DefaultLookupPrecision = 1.0;

        /// <summary>
        /// Default maximum search tree depth of the kd-tree that is used for projection.
        /// </summary>
        public const int DefaultMaxTreeDepth = 15;

        /// <summary>
        /// Kd-tree settings are fixed at construction; only the projection precision can change
        /// later.
        /// </summary>
        private readonly double _lookupPrecision;
        private readonly int _maxTreeDepth;
        private readonly LocalBSplineTrack _track;
        /// <summary>
        /// Written only in the constructor and, under _lock, in the setter, which clears the cached
        /// projectors at the same time.
        /// </summary>
        private double _projectionPrecision;
        /// <summary>
        /// Used when perpendicularToGradient is false. It is volatile so the unlocked null check
        /// reads the latest reference.
        /// </summary>
        private volatile BSplineProjection _horizontalTrackProjection;

        private BSplineProjection HorizontalTrackProjection
        {
            get
            {
                // Double-checked locking: the unlocked check skips the lock once the projector
                // exists, and the second check under the lock stops two threads from both creating
                // it.
                if (_horizontalTrackProjection == null)
                {
                    lock (_lock)
                    {
                        if (_horizontalTrackProjection == null)
                        {
                            _horizontalTrackProjection = BSplineProjection.CreateProjection(_track.ReferenceSpline,
                                perpendicularToGradient: false, lookupPrecision: _lookupPrecision, maxTreeDepth: _maxTreeDepth);
                            // Created with the precision current at first use; a later precision
                            // change nulls the field so the next access rebuilds it.
                            _horizontalTrackProjection.ProjectionPrecision = _projectionPrecision;
                        }
                    }
                }

                return _horizontalTrackProjection;
            }
        }

        /// <summary>
        /// Same lazy pattern as the horizontal projector; used when perpendicularToGradient is
        /// true.
        /// </summary>
        private volatile BSplineProjection _trackProjection3D;

        private BSplineProjection TrackProjection3D
        {
            get
            {
                if (_trackProjection3D == null)
                {
                    lock (_lock)
                    {
                        if (_trackProjection3D == null)
                        {
                            _trackProjection3D = BSplineProjection.CreateProjection(_track.ReferenceSpline,
                                perpendicularToGradient: true, lookupPrecision: _lookupPrecision, maxTreeDepth: _maxTreeDepth);
                            _trackProjection3D.ProjectionPrecision = _projectionPrecision;
                        }
                    }
                }

                return _trackProjection3D;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTrackProjection"/> class, from a track, using the default
        /// projection precision, kd-tree lookup precision and maximum tree depth.
        /// </summary>
        /// <param name="track">Track to project onto.</param>
        public LocalTrackProjection(LocalBSplineTrack track)
            : this(track, DefaultProjectionPrecision, DefaultLookupPrecision, DefaultMaxTreeDepth)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTrackProjection"/> class, from a track and a precision to use during
        /// the projection, using the default kd-tree lookup precision and maximum tree depth.
        /// </summary>
        /// <param name="track">Track to project onto.</param>
        /// <param name="projectionPrecision">Projection precision to use, must satisfy: projectionPrecision &gt;= 1e-5</param>
        public LocalTrackProjection(LocalBSplineTrack track, double projectionPrecision)
            : this(track, projectionPrecision, DefaultLookupPrecision, DefaultMaxTreeDepth)
        { }

        /// <summary>
        /// Guards creation of both cached projectors and the precision setter. As a field
        /// initializer it is set before any constructor body runs.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalTrackProjection"/> class, from a track, a precision to use during
        /// the projection, and a custom kd-tree lookup precision.
        /// The custom precision is useful for custom scanning use cases (not used in MTS) in order to locate the initial
        /// track knot to start the search from faster. Since track profiles are smooth curves, when the upstream
        /// working project (scanning data source) is guaranteed not to jump in odometer measurements while projecting
        /// onto the track, such a custom lookup precision is both safe to use, and can speed up the overall scan processing. 
        /// </summary>
        /// <param name="track">Track to project onto.</param>
        /// <param name="projectionPrecision">Projection precision to use, must satisfy: projectionPrecision &gt;= 1e-5</param>
        /// <param name="lookupPrecision">Custom lookup precision, must satisfy: 0.1 &lt;= lookupPrecision &lt;= 100, in meters.</param>
        /// <param name="maxTreeDepth">Maximum tree depth of the underlying kd-tree, must satisfy: 5 &lt;= maxTreeDepth &lt;= 24.</param>
        public LocalTrackProjection(LocalBSplineTrack track, double projectionPrecision, double lookupPrecision, int maxTreeDepth)
        {
            // Same lower bound as the setter, so the stored precision is never below 1e-5.
            if (projectionPrecision < DefaultProjectionPrecision)
            {
                string errorMessage = string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "projection precision {0} is smaller than minimum allowed value {1}", projectionPrecision, DefaultProjectionPrecision);
                throw new System.ArgumentOutOfRangeException(nameof(projectionPrecision), errorMessage);
            }

            // Both ranges here and for maxTreeDepth are inclusive, so 0.1, 100, 5 and 24 are
            // accepted.
            if (lookupPrecision < 0.1 || lookupPrecision > 100)
            {
                string errorMessage = string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "kd-tree lookup precision {0} is out of range [0.1, 100]", lookupPrecision);
                throw new System.ArgumentOutOfRangeException(nameof(lookupPrecision), errorMessage);
            }

            if (maxTreeDepth < 5 || maxTreeDepth > 24)
            {
                string errorMessage = string.Format("maxTreeDepth {0} is out of range [5, 24]", maxTreeDepth);
                throw new System.ArgumentOutOfRangeException(nameof(maxTreeDepth), errorMessage);
            }

            // The null check follows the numeric checks, so an invalid number is reported before a
            // null track.
            _track = track ?? throw new System.ArgumentNullException(nameof(track));
            _projectionPrecision = projectionPrecision;
            _lookupPrecision = lookupPrecision;
            _maxTreeDepth = maxTreeDepth;
        }

        /// <summary>
        /// Projects a 2D/3D point onto the track.
        /// </summary>
        /// <param name="point">2D/3D point to project onto the track, with Z-coordinate ignored for 2D projection.</param>
        /// <param name="perpendicularToGradient">True, if strict 3D projection, false if use 2D gradient system for height projection.</param>
        /// <returns>Projection result object.</returns>
        public ILocalTrackProjectionResult Project(Point3D point, bool perpendicularToGradient = true)
        {
            return ProjectInternal(extrapolate: false, point, perpendicularToGradient);
        }

        /// <summary>
        /// Projects a 2D/3D point onto the track, and extends the projection beyond the start/end of the track if required,
        /// possible by extrapolating by the distance it sticks out. For obtaining extended station values and for curvature
        /// estimation, the curve will be extended both onto 1st order (linear) and 2nd order (parabolic) in order to receive
        /// good approximations.
        /// </summary>
        /// <param name="point">2D/3D point to project onto the track, with Z-coordinate ignored for 2D projection.</param>
        /// <param name="perpendicularToGradient">True, if strict 3D projection, false if use 2D gradient system for height projection.</param>
        /// <returns>Projection result object.</returns>
        public ILocalTrackProjectionResult ProjectAndExtrapolate(Point3D point, bool perpendicularToGradient)
        {
            return ProjectInternal(extrapolate: true, point, perpendicularToGradient);
        }

        /// <summary>
        /// Gets/sets the precision used during the projection. The precision has to be smaller than the (estimated)
        /// size of the arclength of the fitted BSpline, but at least larger than <see cref="DefaultProjectionPrecision"/>,
        /// which represents the machine precision for a 64-bit double.
        /// </summary>
        public double ProjectionPrecision
        {
            get => _projectionPrecision;
            set
            {
                if (value < DefaultProjectionPrecision)
                {
                    string errorMessage = string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "projection precision {0} is smaller than minimum allowed value {1}", value, DefaultProjectionPrecision);
                    throw new System.ArgumentOutOfRangeException(nameof(value), errorMessage);
                }

                // Clearing both projectors, even for an unchanged value, forces a rebuild with the
                // new precision. Using the creation lock keeps a concurrent creation from storing
                // a projector with the old precision after the reset.
                lock (_lock)
                {
                    _horizontalTrackProjection = null;
                    _trackProjection3D = null;
                    _projectionPrecision = value;
                }
            }
        }

        /// <summary>
        /// Maps a spline projection to track information: spline parameter to local station, an
        /// optional correction of the projection, then evaluation at the final parameter.
        /// </summary>
        private ILocalTrackProjectionResult ProjectInternal(bool extrapolate, Point3D point, bool perpendicularToGradient)
        {
            var tr = _track;
            // perpendicularToGradient selects the 3D projector; otherwise the horizontal one is
            // used, each created on first access.
            var trackProjection = perpendicularToGradient ? TrackProjection3D : HorizontalTrackProjection;
            Core.Projections.BSplineProjectionResult projection = trackProjection.Project(point, extrapolate);

            // Project onto super elevation track
            double parametricLocation = projection.ParametricSplineLocation;
            // The station comes from the uncorrected parameter and is what TryImproveProjection
            // receives; it is not recomputed after a correction.
            double localStation = tr.Parametric2LocalChainage(parametricLocation);

            // With no correction, or when TryImproveProjection returns false, the original spline
            // projection is kept.
            DesignProjectionCorrection projCorr = tr.GetDesignProjectionCorrection();
            if (projCorr != null && projCorr.TryImproveProjection(
                trackProjection, projection, localStation, out Core.Projections.BSplineProjectionResult betterProjection))
            {
                parametricLocation = betterProjection.ParametricSplineLocation;
                projection = betterProjection;
            }

            // Evaluation uses the possibly corrected parameter; ExtrapolateAtParametric is used
            // only for ProjectAndExtrapolate, EvaluateAtParametric for Project.
            var trackInfo = extrapolate ? tr.ExtrapolateAtParametric(parametricLocation) : tr.EvaluateAtParametric(parametricLocation);
            // The result pairs the spline projection, corrected if a correction applied, with the
            // track info.
            return new LocalTrackProjectionResult(projection, trackInfo);
        }
    }
}
