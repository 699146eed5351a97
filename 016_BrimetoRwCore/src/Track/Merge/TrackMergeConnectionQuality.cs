/*
 * Measures how the end of one track segment joins the start of another, and picks the best order
 * and direction for a pair. The private constructor takes one snapshot per candidate: the signed
 * gap or overlap along the end planes, the travel-direction tangents at the midpoint of the two
 * end points, and the lateral and height offset between the two centrelines.
 * GetBestPossibleConnectionOrNull tries every order and orientation that TryConnect accepts and
 * keeps the one with the smallest mean squared location error. As a side effect it sets the
 * slave's IsSegmentReversed to match that candidate. Checking the result against
 * TrackMergeSettings is a separate call to IsValid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Merge
{
    /// <summary>
    /// This class evaluates the connection between two segments.
    /// </summary>
    public sealed class TrackMergeConnectionQuality
    {
        /// <summary>
        /// Both tracks are projected at the same midpoint, so the tangents and offsets describe one
        /// joint location. The reversal flags are copied here, so toggling a segment later does not
        /// change a candidate that is already built.
        /// </summary>
        private TrackMergeConnectionQuality(TrackSegment left, TrackSegment right)
        {
            LeftId = left.Id;
            RightId = right.Id;
            IsLeftSegmentReversed = left.IsSegmentReversed;
            IsRightSegmentReversed = right.IsSegmentReversed;
            SignedDistance = left.SignedDistance(right);
            Point3D middle = left.GetMidPoint(right);

            LocalTrackProjection leftProj = left.UnmodifiedTrack.LocalTrackProjection;
            LocalTrackProjection rightProj = right.UnmodifiedTrack.LocalTrackProjection;
            var leftInfo = leftProj.Project(middle, true);
            var rightInfo = rightProj.Project(middle, true);
            // A reversed segment runs against its unmodified track, so its tangent is negated and
            // both tangents point in the travel direction of the joined track.
            LeftMergeTangent = (left.IsSegmentReversed) ? (-leftInfo.DirectionForward) : (+leftInfo.DirectionForward);
            RightMergeTangent = (right.IsSegmentReversed) ? (-rightInfo.DirectionForward) : (+rightInfo.DirectionForward);

            // The right centreline point is projected onto the left track, so Offset is the
            // distance between the two centrelines at the joint, measured in the left track's
            // frame.
            var rightTrackCenterToLeftCenter = leftProj.Project(rightInfo.TrackCenter, true);

            Offset = rightTrackCenterToLeftCenter.MeasureOffsetToCenter(true, true);
            // Each of the three components is weighted equally. Example: ds = 0.3, dq = 0.003, dh
            // = 0 gives (0.09 + 0.000009) / 3 ≈ 0.030003.
            MeanSquaredLocationError = (SignedDistance*SignedDistance + Offset.Lateral*Offset.Lateral + Offset.Height*Offset.Height)/3.0;
        }

        public string LeftId { get; }
        public string RightId { get; }
        public bool IsLeftSegmentReversed { get; }
        public bool IsRightSegmentReversed { get; }

        public double SignedDistance { get; }
        public Vector3D LeftMergeTangent { get; }
        public Vector3D RightMergeTangent { get; }

        public CoordinateOffset Offset { get; }
        public double DeltaTangentAngle => Vector3D.Angle(LeftMergeTangent, RightMergeTangent);
        public double MeanSquaredLocationError { get; }

        public bool IsValid(TrackMergeSettings settings)
        {
            if(settings == null) throw new ArgumentNullException(nameof(settings));
            // A distance of exactly zero is treated as an overlap, so only the overlap limits
            // apply to it.
            bool isOverlap = (SignedDistance <= 0);
            if(isOverlap && (-SignedDistance) > settings.MaximumOverlap) return false;
            if(!isOverlap && SignedDistance > settings.MaximumGap) return false;
            
            var tangentAngle = DeltaTangentAngle;
            // The allowed angle and the allowed offset both grow with the gap length, so a long
            // gap may be curved more than an overlap.
            var maxTangentAngle = settings.GetMaxDeltaTangentAngle(SignedDistance);
            if(tangentAngle > maxTangentAngle) return false;
            var dqOrDh = settings.GetMaxDqDhThreshold(SignedDistance, tangentAngle);
            if(Math.Abs(Offset.Lateral) > dqOrDh || Math.Abs(Offset.Height) > dqOrDh) return false;
            return true;
        }

        /// <summary>
        /// Each segment is drawn as an arrow pointing in its travel direction, so a reversed
        /// segment gets an arrowhead on its left side.
        /// </summary>
        public string ToConnectionString()
        {
            var sb = new StringBuilder();
            if(IsLeftSegmentReversed)
            {
                sb.Append('⯇');
                sb.Append('─');
                sb.Append(LeftId);
                sb.Append('─');
                sb.Append('─');
            }
            else
            {
                sb.Append('─');
                sb.Append('─');
                sb.Append(LeftId);
                sb.Append('─');
                sb.Append('⯈');
            }
            sb.Append(' ');
            sb.Append(' ');
            if(IsRightSegmentReversed)
            {
                sb.Append('⯇');
                sb.Append('─');
                sb.Append(RightId);
                sb.Append('─');
                sb.Append('─');
            }
            else
            {
                sb.Append('─');
                sb.Append('─');
                sb.Append(RightId);
                sb.Append('─');
                sb.Append('⯈');
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            // The angle is shown in degrees; every length is printed with an explicit sign and at
            // most three decimals.
            return string.Format(NumberFormatInfo.InvariantInfo, "ds{0:+0.###;-0.###}m dq{1:+0.###;-0.###}m dh{2:+0.###;-0.###}m tangents~{3:0.###}°\r\n{4}", SignedDistance, Offset.Lateral, Offset.Height, DeltaTangentAngle*180/Math.PI, ToConnectionString());
        }

        /// <summary>
        /// Both ends must point within 20° of each other; the cosine threshold is about 0.9397.
        /// </summary>
        public const double AngularTolerance = 0.3490658503988659; // rad (=20°) 
        public static readonly double AngularDotProductThreshold = Math.Cos(AngularTolerance);

        /// <summary>
        /// Throws if gauge or cant differ, or if both segments have the same Id. Only the slave's
        /// orientation is ever changed; the master keeps its own.
        /// </summary>
        public static TrackMergeConnectionQuality GetBestPossibleConnectionOrNull(TrackSegment master, TrackSegment slave)
        {
            if(master == null) throw new ArgumentNullException(nameof(master));
            if(slave == null) throw new ArgumentNullException(nameof(slave));
            if(!master.ReferenceGauge.Equals(slave.ReferenceGauge) || !master.CantBase.Equals(slave.CantBase)) throw new ArgumentException("ReferenceGauge or CantBase don't match");
            if(master.Id.Equals(slave.Id)) throw new ArgumentException("segments have the same ID");
            // OrderBy walks the whole sequence before sorting, so all four orientation cases run
            // first. If none connects, the slave is left with IsSegmentReversed = true.
            var min = EnumeratePotentialConnections(master, slave).OrderBy(o=>o.MeanSquaredLocationError).FirstOrDefault();
            if(min == null) return null;
            // The slave can be on either side of the winning candidate, so its flag is read from
            // whichever side carries its Id.
            slave.IsSegmentReversed = (min.LeftId == slave.Id) ? min.IsLeftSegmentReversed : min.IsRightSegmentReversed;
            return min;
        }

        /// <summary>
        /// The sequence is lazy, and each TryConnect runs under the slave orientation set just
        /// before it. Reading it again switches the slave between unreversed and reversed.
        /// </summary>
        private static IEnumerable<TrackMergeConnectionQuality> EnumeratePotentialConnections(TrackSegment master, TrackSegment slave)
        {
            slave.IsSegmentReversed = false;
            if (TryConnect(master, slave, out var connection1)) yield return connection1;
            if(TryConnect(slave, master, out var connection2)) yield return connection2;
            slave.IsSegmentReversed = true;
            if(TryConnect(master, slave, out var connection3)) yield return connection3;
            if(TryConnect(slave, master, out var connection4)) yield return connection4;
        }

        /// <summary>
        /// Compares the travel direction at the end of left with that at the start of right. Pairs
        /// whose dot product is at or below cos 20° get no quality object.
        /// </summary>
        internal static bool TryConnect(TrackSegment left, TrackSegment right, out TrackMergeConnectionQuality quality)
        {
            if(left == null || right == null) throw new ArgumentNullException();
            Vector3D leftDirection = left.EndPlane.NormalVector;
            Vector3D rightDirection = right.StartPlane.NormalVector;

            var dotProduct = Vector3D.DotProductNormalized(leftDirection, rightDirection);
            if(dotProduct <= AngularDotProductThreshold)
            {
                quality = null;
                return false;
            }

            quality = new TrackMergeConnectionQuality(left, right);
            return true;
        }
    }
}
