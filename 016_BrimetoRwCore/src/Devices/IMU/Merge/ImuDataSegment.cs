/*
 * Wraps one processed IMU recording as a chain piece that can be flipped. The constructor samples
 * the track once at its begin and end stations. IsReversed then swaps which sample acts as start
 * or end and negates forward directions, so callers always see the piece in chain order. ConnectTo
 * measures how this piece's end meets another piece's start, states the offset in this piece's end
 * frame, and hands the figures to ImuDataConnection to grade. The merge code flips IsReversed on
 * candidates before calling ConnectTo, so each result depends on the orientation set at call time.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU.Merge.Connection;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Devices.IMU.Merge
{
    public class ImuDataSegment
    {
        /// <summary>
        /// Track samples taken once, in recording order; the orientation-aware StartInfo and
        /// EndInfo choose between them.
        /// </summary>
        private readonly ITrackInfo _startInfo;
        private readonly ITrackInfo _endInfo;

        internal ImuDataSegment(IImuProcessingResult data)
        {
            if (data == null) { throw new ArgumentNullException(); }
            if (data.ReferencePoints == null) { throw new ArgumentException("preview trajectory cannot be merged; absolute coordinates are required"); }
            var track = data.IMUTrack;
            // Only tracks whose FixedSide is Left are accepted, so all pieces share one side
            // convention before their right vectors are compared.
            if(track.FixedSide != Side.Left) { throw new ArgumentException("FixedSide " + track.FixedSide + " in movement direction"); }
            this.Data = data;
            this._startInfo = track.EvaluateAtLocalStation(track.LocalBeginStation);
            this._endInfo = track.EvaluateAtLocalStation(track.LocalEndStation);
        }

        public IImuProcessingResult Data { get; }

        /// <summary>
        /// The merge code sets this while testing orientations. It flips start and end point
        /// numbers, track samples and plane normals without touching Data.
        /// </summary>
        public bool IsReversed { get; internal set; }


        public string StartPtNo => IsReversed ? this.Data.MeasuredPoints.Last().PointNo : this.Data.MeasuredPoints[0].PointNo;
        public string EndPtNo => !IsReversed ? this.Data.MeasuredPoints.Last().PointNo : this.Data.MeasuredPoints[0].PointNo;


        private ITrackInfo StartInfo => this.IsReversed ? this._endInfo : this._startInfo;

        private ITrackInfo EndInfo => this.IsReversed ? this._startInfo : this._endInfo;

        public Point3D StartTrackCenter => this.StartInfo.TrackCenter;

        public Point3D EndTrackCenter => this.EndInfo.TrackCenter;

        /// <summary>
        /// The normal points in travel direction, because a reversed piece negates the recorded
        /// forward vector. For two pieces running the same way end to start, its dot product with
        /// the previous end's forward is therefore near 1.
        /// </summary>
        public Plane3D StartPlane
        {
            get
            {
                var info = this.StartInfo;
                return this.IsReversed
                    ? new Plane3D(info.TrackCenter, -info.DirectionForward)
                    : new Plane3D(info.TrackCenter, info.DirectionForward);
            }
        }

        public Plane3D EndPlane
        {
            get
            {
                var info = this.EndInfo;
                return this.IsReversed
                    ? new Plane3D(info.TrackCenter, -info.DirectionForward)
                    : new Plane3D(info.TrackCenter, info.DirectionForward);
            }
        }

        /// <summary>
        /// Link from this piece to its successor in the chain; it stays null for the last piece and
        /// for pieces never joined.
        /// </summary>
        internal ImuDataConnection Connection { get; set; }

        internal ImuDataConnection ConnectTo(ImuDataSegment next, ImuMergeSettings settings)
        {
            if (next == null) { throw new ArgumentNullException(); }
            if (object.ReferenceEquals(this, next)) { throw new ArgumentException("cannot connect segment with itself"); }
            if (object.ReferenceEquals(this.Data, next.Data)) { throw new ArgumentException("cannot connect a line with itself"); }

            var ptNo1 = this.EndPtNo;
            var ptNo2 = next.StartPtNo;
            var isReversed1 = this.IsReversed;
            var isReversed2 = next.IsReversed;

            // If the next start projects onto this track, the pieces overlap: the offset is
            // measured from the projected foot point and the overlap length is reported. Otherwise
            // the gap offset is measured from this end's track center.
            var nextRefPos = next.StartTrackCenter;
            if (this.Data.IMUTrack.TryProject(
                true,
                nextRefPos,
                true,
                out ITrackProjectionResult projection))
            {
                this.GetEndCoordinateSystem(projection, out var ri, out var fw, out var up);
                var offsetVector = new Vector3D(projection.TrackCenter, nextRefPos);
                var offset = Projections.CoordinateOffset3D.Calculate(
                    ri, fw, up,
                    offsetVector);

                var directionDotProduct = Vector3D.DotProduct(fw, next.StartPlane.NormalVector);

                // Distance along the track between the foot point and this end; e.g. a projection
                // at station 105.2 with the end at 107.0 gives 1.8.
                var overlapLength = this.OverlapLength(projection);

                return ImuDataConnection
                    .CreateOverlapConnection(ptNo1, isReversed1, ptNo2, isReversed2, overlapLength, offset, directionDotProduct, settings);
            }
            else
            {
                this.GetEndCoordinateSystem(out var ri, out var fw, out var up);
                var offsetVector = new Vector3D(this.EndTrackCenter, nextRefPos);
                var offset = Projections.CoordinateOffset3D.Calculate(
                    ri, fw, up,
                    offsetVector);

                var directionDotProduct = Vector3D.DotProduct(fw, next.StartPlane.NormalVector);
                return ImuDataConnection
                    .CreateConnectionWithGap(ptNo1, isReversed1, ptNo2, isReversed2, offset, directionDotProduct, settings);
            }
        }

        public override string ToString()
        {
            var track = this.Data.IMUTrack;
            return this.IsReversed
                ? $"{track.MeasuredEndPoint.PointNo}<-{track.MeasuredStartPoint.PointNo}"
                : $"{track.MeasuredStartPoint.PointNo}->{track.MeasuredEndPoint.PointNo}";
        }


        /// <summary>
        /// Right and forward are negated together when reversed while up is kept, which keeps the
        /// frame right-handed because flipping two axes preserves orientation.
        /// </summary>
        private void GetEndCoordinateSystem(out Vector3D ri, out Vector3D fw, out Vector3D up)
        {
            var end = this.IsReversed ? this._startInfo : this._endInfo;
            var sign = this.IsReversed ? -1d : +1d;

            ri = sign * end.DirectionRight;
            fw = sign * end.DirectionForward;
            up = end.DirectionUpwards;
        }

        /// <summary>
        /// Same frame as above but taken at the projection foot point, so overlap offsets are
        /// measured against the local track direction there rather than at the end.
        /// </summary>
        private void GetEndCoordinateSystem(ITrackProjectionResult projection, out Vector3D ri, out Vector3D fw, out Vector3D up)
        {
            var sign = this.IsReversed ? -1d : +1d;

            ri = sign * projection.DirectionRight;
            fw = sign * projection.DirectionForward;
            up = projection.DirectionUpwards;
        }

        private double OverlapLength(ITrackProjectionResult projection)
        {
            return Math.Abs(projection.LocalStation - this.EndInfo.LocalStation);
        }
    }
}
