/*
 * Finds, for a point near a modelled track, the chord of requested backward and forward lengths
 * around the point's projection, and reports its versines and, optionally, radius estimates. A
 * query first projects the point onto the track. TryGetChordIterative then repeatedly evaluates
 * reference points at both chord ends along the local track and shifts the ends until the measured
 * partial lengths match the requested ones within ChordLengthPrecision. A reference point
 * function, built once per query, decides which point of the track cross-section forms the chord:
 * a rail or an axis. The query methods return false instead of throwing when the track cannot
 * supply a chord.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track
{
    /// <summary>
    /// Calculates track versines ("horizontal versine" (dq) and "vertical versine" (dh)) for given location and track chord configuration (<see cref="ChordLengthForward"/>, <see cref="ChordLengthBackwards"/>).
    /// </summary>
    public class TrackChordCalculator
    {
        #region settings and properties

        /// <summary>
        /// Maximum number of iterations. If iteration fails (for example track ends in the middle of chord) then result is false.
        /// </summary>
        public const int MaxIterations = 100;

        /// <summary>
        /// The calculated chord (<see cref="TrackChord"/>) will have a length in 3D space <see cref="TrackChord.ChordLength3D"/> that only differs from the specified length (constructor parameter <see cref="ChordLengthForward"/> and <see cref="ChordLengthBackwards"/>) within this tolerance.
        /// </summary>
        public const double ChordLengthPrecision = 0.0004;

        /// <summary>
        /// Track on which all chords are measured; never null after construction.
        /// </summary>
        private readonly BSplineTrack _track;

        /// <summary>
        /// Symmetric chord: chordLength is split evenly, so the lower limit of 0.002 leaves each
        /// half above the 0.001 that the asymmetric constructor requires. For example, 20 m gives
        /// 10 m backwards and 10 m forwards.
        /// </summary>
        public TrackChordCalculator(BSplineTrack track, double chordLength, bool perpendicularToCant)
        {
            if (double.IsNaN(chordLength) || double.IsInfinity(chordLength) || chordLength <= 0.002)
                throw new ArgumentOutOfRangeException(nameof(chordLength), "chordLength=" + chordLength);
            // A null track throws ArgumentNullException without a parameter name.
            _track = track ?? throw new ArgumentNullException();
            ChordLengthForward = chordLength/2;
            ChordLengthBackwards = chordLength/2;
            PerpendicularToCant = perpendicularToCant;
        }

        /// <summary>
        /// Asymmetric chord: each side is given on its own and must be finite and longer than
        /// 0.001. A calculator built this way can give versines but not radii, because
        /// TryGetVersinesAndRadius requires equal sides.
        /// </summary>
        public TrackChordCalculator(BSplineTrack track, double chordLengthFwd, double chordLengthBwd, bool perpendicularToCant)
        {
            if (double.IsNaN(chordLengthFwd) || double.IsInfinity(chordLengthFwd) || chordLengthFwd <= 0.001)
                throw new ArgumentOutOfRangeException(nameof(chordLengthFwd), "chordLengthFwd=" + chordLengthFwd);
            if (double.IsNaN(chordLengthBwd) || double.IsInfinity(chordLengthBwd) || chordLengthBwd <= 0.001)
                throw new ArgumentOutOfRangeException(nameof(chordLengthBwd), "chordLengthBwd=" + chordLengthBwd);
            _track = track ?? throw new ArgumentNullException();
            ChordLengthForward = chordLengthFwd;
            ChordLengthBackwards = chordLengthBwd;
            
            PerpendicularToCant = perpendicularToCant;
        }

        /// <summary>
        /// Length from <see cref="TrackChord.ChordTarget" /> to <see cref="TrackChord.End" />.
        /// </summary>
        public double ChordLengthForward { get; }

        /// <summary>
        /// Length from <see cref="TrackChord.Start" /> to <see cref="TrackChord.ChordTarget" />.
        /// </summary>
        public double ChordLengthBackwards { get; }
        
        /// <summary>
        /// See <see cref="TrackChordVersines.PerpendicularToCant"/>.
        /// </summary>
        public bool PerpendicularToCant { get; }

        #endregion

        /// <summary>
        /// Projects the point onto the track, builds the chord for the one position and returns its
        /// versines in the frame set by PerpendicularToCant. Either failure yields false and
        /// default versines.
        /// </summary>
        public bool TryGetVersines(Point3D point, TrackChordPosition position, out TrackChordVersines versines)
        {
            if (!_track.TryProject(true, point, true, out var projectionResult))
            {
                versines = default(TrackChordVersines);
                return false;
            }

            if (!TryGetChordIterative(projectionResult, position, out var chord))
            {
                versines = default(TrackChordVersines);
                return false;
            }

            versines = chord.ComputeVersines(PerpendicularToCant);
            return true;
        }

        /// <summary>
        /// Works like the single-position overload but reuses one projection for several positions.
        /// versines is allocated before any step can fail, so on false it holds computed entries
        /// before the failing step and default entries from there on. Null or empty positions throw
        /// instead of returning false.
        /// </summary>
        public bool TryGetVersines(Point3D point, TrackChordPosition[] positions, out TrackChordVersines[] versines)
        {
            if (positions == null)
                throw new ArgumentNullException(nameof(positions));
            var count = positions.Length;
            if (count == 0)
                throw new ArgumentOutOfRangeException(nameof(positions), "positions.Length = " + count);
            versines = new TrackChordVersines[count];
            if (!_track.TryProject(true, point, true, out var projectionResult))
                return false;
            for (var i = 0; i < count; i++)
            {
                // Stops at the first position whose chord cannot be built; later positions are not
                // tried.
                if (!TryGetChordIterative(projectionResult, positions[i], out var chord))
                    return false;
                versines[i] = chord.ComputeVersines(PerpendicularToCant);
            }
            return true;
        }

        /// <summary>
        /// Also estimates horizontal and vertical radii from the versines. Both radii are NaN when
        /// the method returns false.
        /// </summary>
        public bool TryGetVersinesAndRadius(Point3D point, TrackChordPosition position, out TrackChordVersines versines, out double radiusH, out double radiusV)
        {
            // The sagitta formula used for radii assumes the target sits in the middle of the
            // chord, so backward and forward lengths must be exactly equal.
            if (!ChordLengthForward.Equals(ChordLengthBackwards))
                throw new InvalidOperationException(string.Format(NumberFormatInfo.InvariantInfo, "cannot calculate radius from asymmetric chord {0}|{1}", ChordLengthBackwards, ChordLengthForward));
            // In the canted frame the two versines are not split into horizontal and vertical, so
            // radii are refused.
            if (PerpendicularToCant)
                throw new InvalidOperationException("cannot separate horizontal and vertical radii in canted system (PerpendicularToCant)");
            radiusH = double.NaN;
            radiusV = double.NaN;
            versines = default(TrackChordVersines);
            if (!_track.TryProject(true, point, true, out var projectionResult) ||
                !TryGetChordIterative(projectionResult, position, out var chord))
                return false;
            versines = chord.ComputeVersines(false);
            // The radius uses the chord's plan length, while the versines come from the 3D chord.
            var chordLength = chord.ChordLength2D;
            versines.EstimateRadii(chordLength, out radiusH, out radiusV);
            return true;
        }

        /// <summary>
        /// Iterates on local stations. It starts with the ends at the target's local station minus
        /// ChordLengthBackwards and plus ChordLengthForward, builds the chord, and moves each end
        /// by the difference between measured and requested partial length. It fails if an end
        /// leaves the local track range or no match is found within MaxIterations.
        /// </summary>
        internal bool TryGetChordIterative(ITrackProjectionResult targetInfo, TrackChordPosition position, out TrackChord chord)
        {
            // The reference point function is chosen once from the target, so all three points of
            // every trial chord follow the same rule.
            var getReferencePoint = GetRefPointFunc(position, targetInfo);
            var innerTrack = _track.LocalTrack;
            var innerTarget = getReferencePoint(targetInfo);
            var chordOpenBeginOld = targetInfo.LocalStation - ChordLengthBackwards;
            var chordOpenEndOld = targetInfo.LocalStation + ChordLengthForward;
            for (var tries = 0; tries < MaxIterations; tries++)
            {
                // Checked before every evaluation, since corrections can push an end past the
                // track's first or last local station.
                if (chordOpenBeginOld < innerTrack.LocalBeginStation || chordOpenEndOld > innerTrack.LocalEndStation)
                {
                    chord = null;
                    return false;
                }
                var startInfo = innerTrack.EvaluateAtLocalStation(chordOpenBeginOld);
                var innerPointOpenBegin = getReferencePoint(startInfo);
                var endInfo = innerTrack.EvaluateAtLocalStation(chordOpenEndOld);
                var innerPointOpenEnd = getReferencePoint(endInfo);
                chord = new TrackChord(position, targetInfo, innerTarget, innerPointOpenBegin, innerPointOpenEnd);
                // Example: requested 10 m backwards and measured 10.003 m give correctionBwd
                // +0.003, so the start station moves 0.003 m toward the target; a measured 9.998 m
                // moves it 0.002 m away. The end is corrected the same way with the opposite sign.
                var correctionBwd = chord.PartialLengthFromStart - ChordLengthBackwards;
                var correctionFwd = chord.PartialLengthToEnd - ChordLengthForward;
                if (Math.Abs(correctionBwd) < ChordLengthPrecision && Math.Abs(correctionFwd) < ChordLengthPrecision)
                    return true;

                // apply correction, new chord will have a slightly different length
                chordOpenBeginOld += correctionBwd;
                chordOpenEndOld -= correctionFwd;
            }
            chord = null;
            return false;
        }

        /// <summary>
        /// Maps a chord position to a function that reads the matching point from a track
        /// evaluation. trackInfo is only used by the two axis positions. Unknown positions throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static Func<ILocalTrackInfo, Point3D> GetRefPointFunc(TrackChordPosition position, ILocalTrackInfo trackInfo)
        {
            switch (position)
            {
                case TrackChordPosition.LeftRailHead:
                    return info => info.LeftRailAtMidOfRailHead;
                case TrackChordPosition.LeftRailInnerEdge:
                    return info => info.LeftRailAtInnerEdge;
                case TrackChordPosition.TrackCenter:
                    return info => info.TrackCenter;
                case TrackChordPosition.Axis3D:
                {
                    return GetAxis3DRefPointFunc(trackInfo);
                }
                case TrackChordPosition.Axis2DAndGradient:
                {
                    return GetAxis2DRefPointFunc(trackInfo);
                }
                case TrackChordPosition.RightRailInnerEdge:
                    return info => info.RightRailAtInnerEdge;
                case TrackChordPosition.RightRailHead:
                    return info => info.RightRailAtMidOfRailHead;
                default:
                    throw new ArgumentOutOfRangeException(nameof(position), "unknown position " + position);
            }
        }

        /// <summary>
        /// The position and height reference rails are both fixed from the given trackInfo, so
        /// every evaluated point follows one rule. The last argument is false here and
        /// true in GetAxis2DRefPointFunc, which is otherwise identical.
        /// </summary>
        internal static Func<ILocalTrackInfo, Point3D> GetAxis3DRefPointFunc(ILocalTrackInfo trackInfo)
        {
            // capture the values, not the reference: they are used in a loop of 100 iterations
            Side fixedPosRef = trackInfo.PositionReferenceRail;
            Side fixedHeightRef = trackInfo.HeightReferenceRail;
            

            return info => info.GetTrackAxisVirtual(fixedPosRef, fixedHeightRef, false);
        }

        internal static Func<ILocalTrackInfo, Point3D> GetAxis2DRefPointFunc(ILocalTrackInfo trackInfo)
        {
            // capture the values, not the reference: they are used in a loop of 100 iterations
            Side fixedPosRef = trackInfo.PositionReferenceRail;
            Side fixedHeightRef = trackInfo.HeightReferenceRail;
            

            return info => info.GetTrackAxisVirtual(fixedPosRef, fixedHeightRef, true);
        }
    }
}
