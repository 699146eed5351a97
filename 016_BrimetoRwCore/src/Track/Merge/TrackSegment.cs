/*
 * Wraps one measured track for merging. It keeps the track unmodified and caches its start and end
 * samples. From these it derives start and end planes whose normals follow the chosen travel
 * direction, and the connection code measures gaps, overlaps and midpoints against those planes.
 * On request it returns a copy of the track, turned to the travel direction and optionally trimmed
 * at a cut point, for the merge strategies.
 */
using System;
using System.Text.RegularExpressions;
using Brimeto.Rw.Core.Interpolation.Parametric.Internal;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Track.Merge
{
    /// <summary>
    /// A track segment that is merged with other track segments.
    /// </summary>
    public class TrackSegment
    {
        /// <summary>
        /// Both samples are taken once, at parametric 0 and 1 in the unmodified direction. The
        /// planes are rebuilt from them whenever the orientation changes.
        /// </summary>
        private readonly ILocalTrackInfo _startInfo;
        private readonly ILocalTrackInfo _endInfo;
        private bool _isSegmentReversed;
        
        public TrackSegment(string id, BSplineTrack track)
        {
            Id = FilterTrackName(id);
            UnmodifiedTrack = track ?? throw new ArgumentNullException(nameof(track));
            _startInfo = track.LocalTrack.EvaluateAtParametric(0);
            _endInfo = track.LocalTrack.EvaluateAtParametric(1);
            UpdateStartEndPlane();
        }

        public string Id { get; }

        /// <summary>
        /// This member is not modified. 
        /// </summary>
        public BSplineTrack UnmodifiedTrack { get; }

        public double ReferenceGauge => UnmodifiedTrack.ReferenceGauge;
        public double CantBase => UnmodifiedTrack.BaseCant;

        public bool IsSegmentReversed
        {
            get => _isSegmentReversed;
            internal set
            {
                // Setting the same value returns early, so the planes are rebuilt only when the
                // orientation actually flips.
                if(_isSegmentReversed == value) return;
                _isSegmentReversed = value;
                UpdateStartEndPlane();
            }
        }

        public Plane3D StartPlane { get; private set; }
        public Plane3D EndPlane { get; private set; }

        internal Point3D GetMidPoint(TrackSegment next)
        {
            // Halfway between this segment's end and the next segment's start, in travel
            // direction.
            return 0.5d * (EndPlane.Point + next.StartPlane.Point);
        }

        /// <summary>
        /// Positive means a gap and negative means an overlap, because both normals point forward.
        /// Both planes measure the distance, and the larger magnitude wins. Example: 0.4 and 0.5
        /// give 0.5.
        /// </summary>
        internal double SignedDistance(TrackSegment next)
        {
            var distToNextPlane = EndPlane.SignedDistance(next.StartPlane.Point);
            // The next start plane sees this end point behind it when there is a gap. Negating the
            // value gives it the same sign as the first measurement.
            var distToThisPlane = -next.StartPlane.SignedDistance(EndPlane.Point);

            if(Math.Abs(distToNextPlane) > Math.Abs(distToThisPlane)) return distToNextPlane;
            return distToThisPlane;
        }

        internal LocalBSplineTrack GetDirectionalTrackLocalCopy()
        {
            // A copy is returned, so reversing or trimming it never changes UnmodifiedTrack.
            var localTrack = UnmodifiedTrack.LocalTrack.Copy();
            if(IsSegmentReversed)
            {
                localTrack.Reverse();
            }

            return localTrack;
        }

        /// <summary>
        /// On the Left side, the copy keeps the part from its start to the cut; on the Right side,
        /// from the cut to its end. If the cut projects outside the track and lies more than half
        /// the smoothing distance from it, the whole copy is returned.
        /// </summary>
        internal LocalBSplineTrack GetDirectionalTrackLocalCopy(Point3D cutPoint, Side side, double gapSmoothingDistance)
        {
            var localTrack = GetDirectionalTrackLocalCopy();

            // A reversed copy needs its own projection, so that the station and parametric values
            // refer to the reversed direction. An unreversed copy matches the cached projection.
            ILocalTrackProjectionResult pp = ((IsSegmentReversed) ? new Projections.LocalTrackProjection(localTrack) : UnmodifiedTrack.LocalTrackProjection).Project(cutPoint, true);
            var trackCenterDistanceToCutPoint = Point3D.Distance(pp.TrackCenter, cutPoint);
            var maximumDistance = gapSmoothingDistance / 2.0;
            if(!pp.IsValid() && (trackCenterDistanceToCutPoint)>maximumDistance)
            {
                return localTrack;
            }
            
            if(pp.IsValid())
            {
                if(side == Side.Left)
                {
                    // A cut within 1 mm of the end leaves the copy untrimmed.
                    if(localTrack.LocalEndStation - pp.LocalStation < 1.0E-3)
                    {
                        return localTrack;
                    }

                    return LocalBSplineTrackSplitting.GetSection(localTrack,0, pp.ParametricSplineLocation);
                }

                if(pp.LocalStation - localTrack.LocalBeginStation < 1E-3)
                {
                    return localTrack;
                }
                return LocalBSplineTrackSplitting.GetSection(localTrack, pp.ParametricSplineLocation, 1.0);
            }
            else
            {
                // The closer the cut lies to the track, the more is removed. Example: a smoothing
                // distance of 1.0 and a cut 0.2 m from the centreline give 0.5 − 0.2 = 0.3 m cut
                // back past the projected station.
                var extension = maximumDistance - trackCenterDistanceToCutPoint; // >= 0
                if(side == Side.Left)
                {
                    var modLocalChainage = pp.LocalStation - extension;
                    var modParametric = localTrack.LocalChainage2Parametric(modLocalChainage);
                    return LocalBSplineTrackSplitting.GetSection(localTrack, 0, modParametric);
                }
                else
                {
                    var modLocalChainage = pp.LocalStation + extension;
                    var modParametric = localTrack.LocalChainage2Parametric(modLocalChainage);
                    return LocalBSplineTrackSplitting.GetSection(localTrack, modParametric, 1.0);
                }
            }
        }

        private void UpdateStartEndPlane()
        {
            // When reversed, the ends swap and the normals flip, so StartPlane always sits at the
            // travel start and points forward.
            if(IsSegmentReversed)
            {
                StartPlane = new Plane3D(_endInfo.TrackCenter, -_endInfo.DirectionForward);
                EndPlane = new Plane3D(_startInfo.TrackCenter, -_startInfo.DirectionForward);
            }
            else
            {
                StartPlane = new Plane3D(_startInfo.TrackCenter, +_startInfo.DirectionForward);
                EndPlane = new Plane3D(_endInfo.TrackCenter, +_endInfo.DirectionForward);
            }
        }

        /// <summary>
        /// Each pattern strips a suffix that begins with 14 digits; the first pattern that matches
        /// wins. The greedy name group keeps everything before the last such suffix.
        /// </summary>
        private static readonly Regex[] TrackNameRegexFilters =
        {
            new Regex(@"(?<name>.+)(?<suffix>\d{14}-Local)"),
            new Regex(@"(?<name>.+)(?<suffix>\d{14}-Synchronized_\d+)"),
            new Regex(@"(?<name>.+)(?<suffix>\d{14}$)"),
        };

        private static string FilterTrackName(string id)
        {
            if(id == null) throw new ArgumentNullException(nameof(id));
            foreach(var regex in TrackNameRegexFilters)
            {
                var match = regex.Match(id);
                if(match.Success)
                {
                    return match.Groups["name"].Value;
                }
            }

            // An Id with no matching suffix is kept as it is; a null Id throws.
            return id;
        }
    }
}
