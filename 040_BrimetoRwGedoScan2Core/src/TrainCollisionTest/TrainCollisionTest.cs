/*
 * Checks a compared track for clearance collisions with a primary track, one station at a time. At
 * each internal station it projects the compared clearance profile into the primary cross-section
 * and pairs the tracks by projecting their centres back and forth. It then intersects the compared
 * polygon with the primary's reference polygon. It records overlap area, deepest penetration, both
 * radii and the offsets to the centre of rotation. RunCollisionTestAsync sweeps the configured
 * range on a worker thread. CalculateCollision handles one station and rewrites the shared
 * reference polygon on every call.
 */
using log4net;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.GedoScan2.Core.TrainCollisionTest
{
    public class TrainCollisionTest
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TrainCollisionTest));

        /// <summary>
        /// This is the length passed to the curvature estimate at each station.
        /// </summary>
        private const double ArcLength = 10d;
        private const double MaxRadius = 50_000; // Max. radius for curvature calculation - all higher values are set to 0 (meaning the track is considered straight). Arbitrarily chosen limit (based on optical estimations)
        private const double FallbackRadius = 0; // Fallback value for invalid curvature data (see above)
        private const double MaxExtrapolationLength = 1; // last valid track point will be extrapolated for up to 1 meter

        private readonly BSplineTrack _comparedTrack;
        /// <summary>
        /// This field is not readonly because CorrectReferencePolygon replaces it at every station;
        /// for a static profile, that only means dropping a closing vertex.
        /// </summary>
        private Polygon2D _referencePolygon;
        private readonly BSplineTrack _primaryTrack;
        private readonly IClearanceProfile _referenceClearanceProfile;
        private readonly IClearanceProfile _comparedClearanceProfile;
        private readonly double _internalStartChainage;
        private readonly double _internalEndChainage;
        private readonly double _stepSize;
        
        /// <summary>
        /// referenceClearanceProfile must not be null, because its Points are read at once. Each
        /// point array gives X from index 0 and Y from index 1.
        /// </summary>
        public TrainCollisionTest(BSplineTrack primaryTrack, BSplineTrack comparedTrack, double internalStartStation, double internalEndStation,
            double stepSize, IClearanceProfile referenceClearanceProfile, IClearanceProfile comparedClearanceProfile)
        {
            _primaryTrack = primaryTrack;
            _comparedTrack = comparedTrack;
            _internalStartChainage = internalStartStation;
            _internalEndChainage = internalEndStation;
            _stepSize = stepSize;
            _referenceClearanceProfile = referenceClearanceProfile;
            _comparedClearanceProfile = comparedClearanceProfile;
            _referencePolygon =
                new Polygon2D(Array.ConvertAll(referenceClearanceProfile.Points, DataPointConverter));
        }
        
        /// <summary>
        /// Start, end and step stay at 0. A null reference profile leaves the reference polygon
        /// null.
        /// </summary>
        public TrainCollisionTest(BSplineTrack primaryTrack, BSplineTrack comparedTrack, 
            IClearanceProfile referenceClearanceProfile, IClearanceProfile comparedClearanceProfile)
        {
            _primaryTrack = primaryTrack;
            _comparedTrack = comparedTrack;
            _referenceClearanceProfile = referenceClearanceProfile;
            _comparedClearanceProfile = comparedClearanceProfile;
            if (referenceClearanceProfile is null)
            {
                return;
            }
            _referencePolygon =
                new Polygon2D(Array.ConvertAll(referenceClearanceProfile.Points, DataPointConverter));
        }

        public Task<TrainCollisionTestResultItem[]> RunCollisionTestAsync(IProgress<int> progressCallback, CancellationToken ct)
        {
            // If ct is already cancelled, the task is cancelled before it starts. A cancel during
            // the sweep instead completes the task with a null result.
            return Task.Run(() => RunCollisionTest(progressCallback, ct), ct);
        }

        public TrainCollisionTestResultItem CalculateCollision(double internalStation)
        {
            // Returns null for stations the primary track cannot evaluate.
            if (!_primaryTrack.TryEvaluateAtInternalStation(internalStation, out ITrackInfo primaryTrackInfo)) return null;

            if (!TrainClearanceProjection.TryProjectClearance(primaryTrackInfo, _comparedTrack, _comparedClearanceProfile, MaxExtrapolationLength, out Point2D[] comparedProfile))
            {
                Logger.Warn("Could not project clearance profile to compared track");
                return null;
            }
            
            // The primary centre is projected onto the compared track, then the compared centre is
            // projected back onto the primary. That back projection, not primaryTrackInfo,
            // supplies the primary station, the inclination check and the result. The literal 1
            // equals MaxExtrapolationLength.
            if (!_comparedTrack.TryProjectAndExtrapolate(indirectCalculation: true, primaryTrackInfo.TrackCenter, true, 1, out ITrackProjectionResult comparedTrackInfo)) return null;
            if (!_primaryTrack.TryProjectAndExtrapolate(indirectCalculation: true, comparedTrackInfo.TrackCenter, true, maxExtrapolationLength: MaxExtrapolationLength, out ITrackProjectionResult primaryProjectionResult)) return null;


            // A polygon needs at least three vertices.
            if (comparedProfile.Length < 3)
            {
                Logger.Warn("Projected clearance profile is no polygon");
                return null;
            }

            // Extrapolation can place a projection beyond a track's ends. The stations are
            // therefore clamped to each track's local range before curvature and clearance lookups
            // use them.
            double primaryLocalStation = Math.Clamp(primaryProjectionResult.LocalStation, _primaryTrack.LocalBeginStation, _primaryTrack.LocalEndStation);
            double comparedLocalStation = Math.Clamp(comparedTrackInfo.LocalStation, _comparedTrack.LocalBeginStation, _comparedTrack.LocalEndStation);
            
            // Determine whether the compared profile should be flipped (rotated by 180°) to be indexed like the reference (oriented towards the same direction)
            bool isFacingOppositeDirection = primaryTrackInfo.DirectionForward.DotProduct(comparedTrackInfo.DirectionForward) < 0;

            // This must run before CorrectComparedPolygon, which compares winding against the
            // updated reference polygon.
            CorrectReferencePolygon(primaryLocalStation); // apply dynamic clearance for the reference profile
            
            Polygon2D comparedPolygon = CorrectComparedPolygon(comparedProfile, isFacingOppositeDirection);

            // Actual collision test
            Polygon2D[] intersectionPolygons =
                Polygon2D.Intersect(_referencePolygon, comparedPolygon, 0.001);

            double trainCollisionArea = GetIntersectionArea(intersectionPolygons);
            
            double trainCollisionDepth = GetIntersectionDepth(intersectionPolygons, primaryLocalStation);
            
            // Despite its name, this variable holds 1 divided by the estimated curvature, which is
            // a radius.
            double primaryCurvature = 1d / _primaryTrack.LocalTrack.EstimateCurvatureAtLocalChainage(primaryLocalStation,
                ArcLength);
            double comparedCurvature =
                1d / _comparedTrack.LocalTrack.EstimateCurvatureAtLocalChainage(
                    comparedLocalStation, ArcLength);
            
            // avoid extremely high values for radius
            primaryCurvature = Math.Abs(primaryCurvature) > MaxRadius ? FallbackRadius : primaryCurvature;
            // Example: curvature 0.002 gives radius 500, which is kept. Curvature near 0 gives a
            // radius above 50000, or infinity for exactly 0, which is then set to 0. The sign of a
            // kept radius is preserved.
            comparedCurvature = Math.Abs(comparedCurvature) > MaxRadius ? FallbackRadius : comparedCurvature;
            CoordinateOffset rotationToCenter3D;
            CoordinateOffset rotationToCenterHorizontal;
            
            // choose lower track inclination
            if (Math.Abs(primaryProjectionResult.Inclination) < Math.Abs(comparedTrackInfo.Inclination))
            {
                // calculate offset between track center and center of rotation where the CoordinateOffset struct itself calculates the distance
                rotationToCenter3D = primaryProjectionResult.MeasureOffsetToCenter(perpendicularToGradient: true, perpendicularToCant: true);
                // The 3D offset includes cant and a signed height, while the horizontal offset
                // excludes cant. The result item keeps only the absolute lateral parts, as track
                // distances.
                rotationToCenterHorizontal = primaryProjectionResult.MeasureOffsetToCenter(perpendicularToGradient: false, perpendicularToCant: false);
            }
            else
            {
                // calculate offset between track center and center of rotation where the CoordinateOffset struct itself calculates the distance
                rotationToCenter3D = comparedTrackInfo.MeasureOffsetToCenter(perpendicularToGradient: true, perpendicularToCant: true);
                rotationToCenterHorizontal = comparedTrackInfo.MeasureOffsetToCenter(perpendicularToGradient: false, perpendicularToCant: false);
            }

            return new TrainCollisionTestResultItem(primaryProjectionResult, comparedTrackInfo, _referenceClearanceProfile, comparedProfile, intersectionPolygons, 
                trainCollisionArea, trainCollisionDepth, primaryCurvature, comparedCurvature, rotationToCenter3D, rotationToCenterHorizontal); // Last two entries === Center of Rotation
        }

        private void CorrectReferencePolygon(double localStation)
        {
            // A static profile keeps the polygon built in the constructor.
            if (_referenceClearanceProfile is IDynamicClearanceProfile dynamicReferenceProfile) // Get rid of false-positive train collisions by using dynamic clearance profiles
            {
                var referencePolygonPoints = new List<Point2D>();
                // Each linearized point gives X at index 0 and Y at index 1, evaluated at the
                // clamped local station.
                foreach (double[] point in dynamicReferenceProfile.GetLinearizedProfileForRendering(localStation))
                {
                    referencePolygonPoints.Add(new Point2D(point[0], point[1]));
                }
                _referencePolygon = new Polygon2D(referencePolygonPoints.ToArray());
            }

            // When the polygon reports itself closed, its last vertex is dropped. For a static
            // profile this happens on the first call only, because later calls see the shortened
            // polygon.
            if (_referencePolygon.IsClosed)
            {
                var vertices = _referencePolygon.Vertices.Take(_referencePolygon.Vertices.Length - 1).ToArray();
                _referencePolygon = new Polygon2D(vertices);
            }
        }

        private Polygon2D CorrectComparedPolygon(Point2D[] comparedVertices, bool rotateVertices = false)
        {
            var comparedPolygon = new Polygon2D(comparedVertices);

            if (comparedPolygon.IsClosed) // This should NEVER occur, as a polygon gets processed here
            {
                comparedPolygon = new Polygon2D(comparedPolygon.Vertices.Take(comparedPolygon.Vertices.Length - 1).ToArray());
            }
            
            // If the compared track is oriented towards roughly the opposite direction as the reference, rotate the vertices to resemble the reference orientation
            if (rotateVertices || (_referencePolygon.IsClockwise && comparedPolygon.IsCounterClockwise) ||
                (_referencePolygon.IsCounterClockwise && comparedPolygon.IsClockwise))
            {
                // rotate compared polygon 180°
                var reverseOrderVertices = comparedPolygon.Vertices;
                // Reversing the vertex order flips the winding. This happens when the tracks face
                // opposite ways or when the two windings differ.
                Array.Reverse(reverseOrderVertices);
                comparedPolygon = new Polygon2D(reverseOrderVertices);
            }

            return comparedPolygon;
        }

        private TrainCollisionTestResultItem[] RunCollisionTest(IProgress<int> progressCallback, CancellationToken ct)
        {
            var results = new List<TrainCollisionTestResultItem>();
            double totalLength = _internalEndChainage - _internalStartChainage;
            int progressLast = 0;
            
            // progressCallback must not be null. Progress starts at 0 before the first station.
            progressCallback.Report(progressLast);
            foreach (double internalStation in DoubleRange.Uniform(_internalStartChainage, _internalEndChainage, _stepSize))
            {
                if (ct.IsCancellationRequested)
                {
                    Logger.Warn("User aborted train collision test");
                    // Cancelling discards the results gathered so far.
                    return null;
                }

                TrainCollisionTestResultItem itemResult = CalculateCollision(internalStation);
                // A station where any projection fails yields null and is skipped, so the result
                // can hold fewer items than there are stations.
                if (itemResult is not null)
                {
                    results.Add(itemResult);
                }

                // Example: start 1000, end 1200 and station 1050 give 25. Only increases are
                // reported, so each percentage goes out at most once.
                int progress = (int)Math.Round((internalStation - _internalStartChainage) * 100 / totalLength);

                if (progress > progressLast)
                {
                    progressCallback.Report(progress); 
                    progressLast = progress;
                }
            }

            return results.ToArray();
        }
        
        /// <summary>
        /// Needs at least two values per entry, and any further values are ignored.
        /// </summary>
        private static Point2D DataPointConverter(double[] values) => new Point2D(values[0], values[1]);
        
        private static double GetIntersectionArea(Polygon2D[] intersectionPolygons)
        {
            double intersectionArea = 0;
            foreach (var intersectionPolygon in intersectionPolygons)
            {
                intersectionArea += intersectionPolygon.Area();
            }
            // An empty intersection gives 0. The sum is rounded to three decimals.
            return Math.Round(intersectionArea, 3);
        }
        
        private double GetIntersectionDepth(Polygon2D[] intersectionPolygons, double localStation)
        {
            const double arcInterval = 0.05;
            var clearanceProfile = _referenceClearanceProfile;
            double intersectionDepth = 0;
            // Depth is measured against _referenceClearanceProfile at the local station, not
            // against the corrected polygon.
            foreach (Point2D[] figure in intersectionPolygons.Select(s => s.Vertices))
            {
                int figureLength = figure.Length;
                Point2D previousPoint = figure[0];
                // Walks consecutive vertex pairs of each intersection polygon.
                for (int index = 1; index <= figureLength; index++)
                {
                    Point2D currentPoint = figure[index % figureLength];
                    var vector = new Vector2D(previousPoint, currentPoint);
                    double vectorLength = vector.Length();
                    if (vectorLength <= 0)
                    {
                        // Zero-length edges are skipped, which also avoids the division below.
                        continue;
                    }
                    // A unit direction makes each offset a distance along the edge.
                    vector /= vectorLength;
                    // Example: an edge of length 0.12 is sampled from offset 0 in steps of 0.05,
                    // which gives at least 0, 0.05 and 0.10.
                    foreach (double offset in DoubleRange.Uniform(0, vectorLength, arcInterval))
                    {
                        Point2D currentSubPoint = previousPoint + offset * vector;
                        double depth =
                            clearanceProfile.ComputeDistanceToProfile(currentSubPoint.X, currentSubPoint.Y, localStation);
                        // The maximum starts at 0, so no intersection, or only non-positive
                        // distances, gives a depth of 0.
                        intersectionDepth = Math.Max(intersectionDepth, depth);
                    }
                    previousPoint = currentPoint;
                }
            }
            return intersectionDepth;
        }

    }
}
