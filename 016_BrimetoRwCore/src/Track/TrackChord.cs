/*
 * Represents a chord between two track points and the target point it is measured against, and
 * yields the versines of the target relative to that chord. The constructor projects the target
 * onto the start–end line to split the chord into its two partial lengths and to find the foot
 * point on the chord. ComputeVersines then expresses the offset from that foot point to the target
 * in a local frame. TrackChordCalculator builds instances and adjusts the end points until the
 * partial lengths match the requested ones.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Track
{
    public class TrackChord
    {
        internal TrackChord(TrackChordPosition position, ITrackInfo targetInfo, Point3D trackTarget, Point3D start, Point3D end)
        {
            Position = position;
            TargetInfo = targetInfo;
            Start = start;
            TrackTarget = trackTarget;
            End = end;
            TargetInfo = targetInfo;

            var line = new Line3D(start, end);
            var chordLength3D = Point3D.Distance(start, end);
            var lengthFromStart = line.ProjectedDistance(trackTarget);
            var lengthToEnd = chordLength3D - lengthFromStart;
            // The target must project strictly between start and end; a foot point at or beyond
            // either end throws ArgumentException.
            if (lengthFromStart <= 0 || lengthToEnd <= 0)
                throw new ArgumentException("target out of range");
            PartialLengthFromStart = lengthFromStart;
            PartialLengthToEnd = lengthToEnd;
            // The foot point lies at the fraction lengthFromStart/chordLength3D along the chord;
            // for example, 10 of 20 m gives the midpoint.
            ChordTarget = Point3D.Lerp(start, end, lengthFromStart/chordLength3D);
        }

        public TrackChordPosition Position { get; }
        public ITrackInfo TargetInfo { get; }
        public Point3D Start { get; }
        public Point3D TrackTarget { get; }
        public Point3D ChordTarget { get; }
        public Point3D End { get; }

        /// <summary>
        /// The length from <see cref="Start"/> to target point (<see cref="ChordTarget"/> and <see cref="TrackTarget"/>) before <see cref="End"/>.
        /// </summary>
        public double PartialLengthFromStart { get; }

        /// <summary>
        /// The length from target point (<see cref="ChordTarget"/> and <see cref="TrackTarget"/>) after <see cref="Start"/> to <see cref="End"/>.
        /// </summary>
        public double PartialLengthToEnd { get; }

        /// <summary>
        /// Length between <see cref="Start"/> and <see cref="End"/> in 3D space.
        /// </summary>
        public double ChordLength3D => PartialLengthFromStart + PartialLengthToEnd;

        /// <summary>
        /// Length between <see cref="Start"/> and <see cref="End"/> in 2D space.
        /// </summary>
        public double ChordLength2D => Point3D.Distance2D(Start, End);

        public TrackChordVersines ComputeVersines(bool perpendicularToCant)
        {
            // The frame axes come from the chord direction and the target's inclination. The
            // offset vector is fitted as a·forward − b·right; a is reported as Horizontal and b as
            // Vertical.
            LocalTrackInfoBase.ComputeCoordinateSystem(new Vector3D(Start, End), true, perpendicularToCant, TargetInfo.Inclination, out var forward, out _, out var right);
            // Three equations in two unknowns, so the SVD solve gives the least-squares fit.
            var svd = new SVD(new[] {new[] {forward.X, -right.X}, new[] {forward.Y, -right.Y}, new[] {forward.Z, -right.Z},});
            var delta = new Vector3D(ChordTarget, TrackTarget);
            var rhs = delta.ToArray();
            var versines = svd.Solve(rhs);
            return new TrackChordVersines(Position, perpendicularToCant, versines[0], versines[1]);
        }

        public override string ToString()
        {
            // Always uses the frame rotated by cant, whatever frame a caller used elsewhere, and
            // recomputes the versines on each call.
            var versines = ComputeVersines(true);
            return string.Format(NumberFormatInfo.InvariantInfo, "localCh={0:F3}m chord[-{1:F3}|+{2:F3}] {3}", TargetInfo.LocalStation, PartialLengthFromStart, PartialLengthToEnd, versines);
        }
    }
}
