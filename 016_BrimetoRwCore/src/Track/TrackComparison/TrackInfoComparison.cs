/*
 * Compares one point of a master track with another B-spline track. The static TryCompare entry
 * points project the master's center, both inner rail edges and its reference-rail axis onto the
 * other track, optionally extrapolating past its ends. They then decide whether the two tracks run
 * the same way and choose the height and position reference rails, returning false with no result
 * if any projection fails. The resulting object keeps the master and the four projection results
 * and computes each difference only when it is read. Lateral offsets and direction-dependent
 * values change sign when the tracks run opposite ways, and the extrapolation limit is one static
 * value shared by every comparison.
 */
using System;

namespace Brimeto.Rw.Core.Track.TrackComparison
{
    using System.Globalization;
    using TrackInfo;
    using VectorMath;

    /// <summary>
    /// Comparison between two track infos in different tracks. One of the track infos is called
    /// 'master'.
    /// </summary>
    public class TrackInfoComparison
    {
        /// <summary>
        /// This setting is static, so changing it affects all later extrapolating comparisons
        /// everywhere in the process.
        /// </summary>
        private static double _maximumExtrapolationLength = 1;
        private readonly ITrackInfo _master;
        private readonly ITrackProjectionResult _projectedCenter;
        private readonly ITrackProjectionResult _projectedLeft;
        private readonly ITrackProjectionResult _projectedRight;
        private readonly ITrackProjectionResult _projectedAxis;

        /// <summary>
        /// The maximum extrapolation length at the start and the end of the skeleton. Set this value
        /// to get better/controllable results in case of extremely long skeleton legs and draw
        /// distance.
        /// </summary>
        public static double MaximumExtrapolationLength
        {
            get { return _maximumExtrapolationLength; }
            set
            {
                // The accepted range is 0 to 5 inclusive. Values outside it throw and leave the
                // previous limit in place.
                if (value < 0 || value > 5)
                    throw new ArgumentOutOfRangeException();
                _maximumExtrapolationLength = value;
            }
        }

        #region Preprocessor constructor

        /// <summary> Attempts to compare. </summary>
        /// <exception cref="ArgumentNullException"> Thrown when required parameters are null. </exception>
        /// <param name="masterTrackInfo"> Information describing the master track. </param>
        /// <param name="otherTrack"> Another track of the comparison. </param>
        /// <param name="perpendicularToGradient">
        /// <see langword="true" /> to compute the height perpendicular to the
        /// gradient, <see langword="false" /> to compute the height right-angled
        /// to the horizontal X axis.
        /// </param>
        /// <param name="perpendicularToCant">
        /// <see langword="true" /> to compute the lateral and and height
        /// perpendicular to the track cant, <see langword="false" /> to compute
        /// the lateral right-angled to the horizontal X axis, and to compute the
        /// height right-angled to the lateral. The height still follows the
        /// gradient, if the <paramref name="perpendicularToGradient" /> is set.
        /// </param>
        /// <param name="result"> The result. </param>
        /// <returns> <c>true</c> if it succeeds, <c>false</c> if it fails. </returns>
        public static bool TryCompare(ITrackInfo masterTrackInfo, BSplineTrack otherTrack, bool perpendicularToGradient, bool perpendicularToCant, out TrackInfoComparison result)
        {
            // This overload takes the reference rails from the master and never extrapolates.
            return TryCompare(masterTrackInfo, otherTrack, Mode.HeightPosRefSideFromMaster, perpendicularToGradient, perpendicularToCant, out result);
        }

        /// <summary> Attempts to compare. </summary>
        /// <exception cref="ArgumentNullException"> Thrown when required parameters are null. </exception>
        /// <param name="masterTrackInfo"> Information describing the master track. </param>
        /// <param name="otherTrack"> Another track of the comparison. </param>
        /// <param name="mode"> The mode how to determine the reference rails for comparison. </param>
        /// <param name="perpendicularToGradient">
        /// <see langword="true" /> to compute the height perpendicular to the
        /// gradient, <see langword="false" /> to compute the height right-angled
        /// to the horizontal X axis.
        /// </param>
        /// <param name="perpendicularToCant">
        /// <see langword="true" /> to compute the lateral and and height
        /// perpendicular to the track cant, <see langword="false" /> to compute
        /// the lateral right-angled to the horizontal X axis, and to compute the
        /// height right-angled to the lateral. The height still follows the
        /// gradient, if the <paramref name="perpendicularToGradient" /> is set.
        /// </param>
        /// <param name="result"> The result. </param>
        /// <returns> <c>true</c> if it succeeds, <c>false</c> if it fails. </returns>
        public static bool TryCompare(ITrackInfo masterTrackInfo, BSplineTrack otherTrack, Mode mode, bool perpendicularToGradient, bool perpendicularToCant, out TrackInfoComparison result)
        {
            // Null arguments throw instead of returning false; false is kept for failed
            // projections.
            if (masterTrackInfo == null || otherTrack == null)
                throw new ArgumentNullException();

            // There is no extrapolation here, so any master point that projects beyond the other
            // track's ends makes the comparison fail.
            return TryCompare(masterTrackInfo, otherTrack, mode, ProjectWithoutExtrapolation, perpendicularToGradient, perpendicularToCant, out result);
        }

        private static ITrackProjectionResult ProjectWithoutExtrapolation(BSplineTrack track, Point3D p, bool perp2Grad)
        {
            ITrackProjectionResult tpr;
            // A failed projection becomes null, and the shared TryCompare checks for that.
            return track.TryProject(true, p, perp2Grad, out tpr) ? tpr : null;
        }

        /// <summary> Attempts to compare and extrapolate. </summary>
        /// <exception cref="ArgumentNullException"> Thrown when required parameters are null. </exception>
        /// <param name="masterTrackInfo"> Information describing the master track. </param>
        /// <param name="otherTrack"> Another track of the comparison. </param>
        /// <param name="mode"> The mode how to determine the reference rails for comparison. </param>
        /// <param name="perpendicularToGradient">
        /// <see langword="true" /> to compute the height perpendicular to the
        /// gradient, <see langword="false" /> to compute the height right-angled
        /// to the horizontal X axis.
        /// </param>
        /// <param name="perpendicularToCant">
        /// <see langword="true" /> to compute the lateral and height perpendicular
        /// to the track cant, <see langword="false" /> to compute the lateral
        /// right-angled to the horizontal X axis, and to compute the height
        /// right-angled to the lateral. The height still follows the gradient, if
        /// the <paramref name="perpendicularToGradient" /> is set.
        /// </param>
        /// <param name="result"> The result. </param>
        /// <returns> <c>true</c> if it succeeds, <c>false</c> if it fails. </returns>
        public static bool TryCompareAndExtrapolate(ITrackInfo masterTrackInfo, BSplineTrack otherTrack, Mode mode, bool perpendicularToGradient, bool perpendicularToCant, out TrackInfoComparison result)
        {
            // Null arguments throw here just as they do in TryCompare.
            if (masterTrackInfo == null || otherTrack == null)
                throw new ArgumentNullException();

            // The flow matches TryCompare, except that projections may reach beyond the other
            // track's ends by up to MaximumExtrapolationLength.
            return TryCompare(masterTrackInfo, otherTrack, mode, ProjectAndExtrapolate, perpendicularToGradient, perpendicularToCant, out result);
        }

        private static ITrackProjectionResult ProjectAndExtrapolate(BSplineTrack track, Point3D p, bool perp2Grad)
        {
            ITrackProjectionResult tpr;
            // The limit is read at each projection, not captured when the comparison starts.
            return track.TryProjectAndExtrapolate(true, p, perp2Grad, MaximumExtrapolationLength, out tpr) ? tpr : null;
        }

        #endregion

        #region Private methods

        private static bool TryCompare(ITrackInfo masterTrackInfo, BSplineTrack otherTrack, Mode mode, Func<BSplineTrack, Point3D, bool, ITrackProjectionResult> projectFunc, bool perpendicularToGradient, bool perpendicularToCant, out TrackInfoComparison result)
        {
            // All four master points are taken before any projection. The axis uses the master's
            // own reference rails and gradient elevation, and may be replaced below.
            var mCenter = masterTrackInfo.TrackCenter;
            var mLeft = masterTrackInfo.LeftRailAtInnerEdge;
            var mRight = masterTrackInfo.RightRailAtInnerEdge;
            var mAxis = masterTrackInfo.GetTrackAxisDbStd();
            // Every projection uses perpendicularToGradient. The cant flag is only stored, for the
            // offset measurements made later.
            var oInfoC = projectFunc(otherTrack, mCenter, perpendicularToGradient);
            var oInfoL = projectFunc(otherTrack, mLeft, perpendicularToGradient);
            var oInfoR = projectFunc(otherTrack, mRight, perpendicularToGradient);
            var oInfoA = projectFunc(otherTrack, mAxis, perpendicularToGradient);

            // A single failed projection rejects the whole comparison, so result is null whenever
            // false is returned.
            if (oInfoC == null || oInfoL == null || oInfoR == null || oInfoA == null)
            {
                result = null;
                return false;
            }

            // The direction is judged from the center projection alone.
            var isSameDirection = InfoHasSameDirection(masterTrackInfo, oInfoC);

            // determine reference rail
            Side heightRef, posRef;
            // The reference rails come either from the master as they stand, or from the other
            // track's center projection translated to the master's sides. Any other mode value,
            // such as a cast 2, throws ArgumentOutOfRangeException.
            switch (mode)
            {
                case Mode.HeightPosRefSideFromMaster:
                    GetReferenceRailsFromMaster(masterTrackInfo, out heightRef, out posRef);
                    break;
                case Mode.HeightPosRefSideFromOther:
                    GetReferenceRailsFromOther(oInfoC, isSameDirection, out heightRef, out posRef);
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
            // does the reference rail for comparison differ from that of the master?
            if (heightRef != masterTrackInfo.HeightReferenceRail || posRef != masterTrackInfo.PositionReferenceRail)
            {
                // re-compute the axis on the other reference rail
                mAxis = masterTrackInfo.GetTrackAxisVirtual(posRef, heightRef, true);
                // In HeightPosRefSideFromMaster the chosen rails always equal the master's, so
                // this re-projection only happens in the other mode. A failure here also rejects
                // the comparison.
                oInfoA = projectFunc(otherTrack, mAxis, perpendicularToGradient);
                if (oInfoA == null)
                {
                    result = null;
                    return false;
                }
            }

            // The direction flag and the chosen rails are fixed here, and every Delta property
            // reads them later.
            result = new TrackInfoComparison(masterTrackInfo, isSameDirection, mode, heightRef, posRef, perpendicularToGradient, perpendicularToCant, oInfoC, oInfoL, oInfoR, oInfoA);
            return true;
        }

        /// <summary> Determine if both track infos have the same direction. </summary>
        /// <param name="a"> The first track info. </param>
        /// <param name="b"> The second track info. </param>
        /// <returns> <c>true</c> = same direction </returns>
        private static bool InfoHasSameDirection(ILocalTrackInfo a, ILocalTrackInfo b)
        {
            var a0 = a.DirectionForward;
            var b0 = b.DirectionForward;
            // A positive dot product means the forward axes point less than 90° apart. Exactly
            // perpendicular or opposing tangents count as opposite direction.
            return Vector3D.DotProductNormalized(a0, b0) > 0;
        }

        private static void GetReferenceRailsFromMaster(ITrackInfo master, out Side heightRef, out Side posRef)
        {
            heightRef = master.HeightReferenceRail;
            posRef = master.PositionReferenceRail;
        }

        private static void GetReferenceRailsFromOther(ITrackInfo other, bool isSameDirection, out Side heightRef, out Side posRef)
        {
            // The other track's left and right swap when it runs the other way. Its rails are
            // therefore flipped with Opposite so they name the master's sides.
            heightRef = isSameDirection ? other.HeightReferenceRail : other.HeightReferenceRail.Opposite();
            posRef = isSameDirection ? other.PositionReferenceRail : other.PositionReferenceRail.Opposite();
        }

        #endregion

        /// <summary>
        /// Instances come only from TryCompare after all four projections succeeded, so the
        /// projection fields are never null. IsOtherExtrapolated looks only at the two rail
        /// projections, flagging a parametric location outside 0 to 1.
        /// </summary>
        private TrackInfoComparison(ITrackInfo master, bool isSameDirection, Mode mode, Side heightRef, Side posRef, bool perpendicularToGradient, bool perpendicularToCant, ITrackProjectionResult projectedCenter, ITrackProjectionResult projectedLeft, ITrackProjectionResult projectedRight, ITrackProjectionResult projectedAxis)
        {
            _master = master;
            this.IsSameDirection = isSameDirection;
            this.ReferenceRailMode = mode;
            this.HeightReferenceRail = heightRef;
            this.PositionReferenceRail = posRef;
            this.PerpendicularToGradient = perpendicularToGradient;
            this.PerpendicularToCant = perpendicularToCant;

            _projectedCenter = projectedCenter;
            _projectedLeft = projectedLeft;
            _projectedRight = projectedRight;
            _projectedAxis = projectedAxis;
        }

        /// <summary>
        /// The mode that specifies how the reference rail is determined for comparison -
        /// <see cref="ITrackInfo.HeightReferenceRail" /> and
        /// <see cref="ITrackInfo.PositionReferenceRail" />
        /// </summary>
        public Mode ReferenceRailMode { get; }

        /// <summary>
        /// Height Reference rail of the Comparison (for cant, height anomaly, elevation of gradient
        /// line)
        /// </summary>
        public Side HeightReferenceRail { get; }

        /// <summary> Position Reference rail of the Comparison (for center of the track) </summary>
        public Side PositionReferenceRail { get; }

        /// <summary>
        /// True to measure perpendicular to gradient, False to measure perpendicular to elevation plane
        /// </summary>
        public bool PerpendicularToGradient { get; }

        /// <summary>
        /// TRUE to measure perpendicular to the cant, elevated axes; FALSE to measure perpendicular to
        /// the non-elevated axes H0+R0
        /// </summary>
        public bool PerpendicularToCant { get; }

        #region Computed comparison values

        /// <summary>
        /// Returns True if the other track info belongs to the other track, and the result yields some
        /// extrapolated values.
        /// </summary>
        public bool IsOtherExtrapolated => _projectedLeft.ParametricSplineLocation < 0 || _projectedRight.ParametricSplineLocation < 0 || _projectedLeft.ParametricSplineLocation > 1 || _projectedRight.ParametricSplineLocation > 1;

        /// <summary> Returns True if the master track info is extrapolated. </summary>
        public bool IsMasterExtrapolated => _master.ParametricSplineLocation < 0 || _master.ParametricSplineLocation > 1;

        /// <summary> Gets the parametric location. </summary>
        public double ParametricLocation => _master.ParametricSplineLocation;

        /// <summary> Gets the local chainage. </summary>
        public double LocalChainage => _master.LocalStation;

        /// <summary> Gets the station at track info. </summary>
        /// <value> The internal station. </value>
        public double InternalStation => _master.InternalStation;

        /// <summary> Gets the chainage of the master track. </summary>
        [Obsolete("use InternalStation instead")]
        public Station GlobalChainage => _master.GlobalStation;

        /// <summary> TRUE if the track directions are the same </summary>
        public bool IsSameDirection { get; }

        /// <summary>
        /// Lateral and height difference of the masters' left rail to the other's left or right rail,
        /// depending on track direction.
        /// </summary>
        public CoordinateOffset DeltaLeftRailAtInnerEdge
        {
            get
            {
                // The master's left rail corresponds to the other's left rail only when both
                // tracks run the same way; otherwise the other's right rail lies beside it. The
                // offset is measured in the frame of the left projection, and Delta flips its
                // lateral sign for opposite direction.
                var lPos = this.IsSameDirection ? _projectedLeft.LeftRailAtInnerEdge : _projectedLeft.RightRailAtInnerEdge;
                return Delta(_projectedLeft.MeasureOffset(lPos, PerpendicularToGradient, PerpendicularToCant), this.IsSameDirection);
            }
        }

        /// <summary> Lateral and height difference of the tracks' center. </summary>
        public CoordinateOffset DeltaTrackCenter => Delta(_projectedCenter.MeasureOffsetToCenter(PerpendicularToGradient, PerpendicularToCant), this.IsSameDirection);

        /// <summary> Lateral and height difference of the tracks' axis. </summary>
        public CoordinateOffset DeltaAxisAndGradient
        {
            get
            {
                // The chosen rails name the master's sides. For an opposite-running other track
                // they are flipped to its own sides before its axis is built with the gradient
                // elevation.
                var posRef = this.IsSameDirection ? this.PositionReferenceRail : this.PositionReferenceRail.Opposite();
                var heightRef = this.IsSameDirection ? this.HeightReferenceRail : this.HeightReferenceRail.Opposite();
                var axis = _projectedAxis.GetTrackAxisVirtual(posRef, heightRef, true);
                return Delta(_projectedAxis.MeasureOffset(axis, PerpendicularToGradient, PerpendicularToCant), this.IsSameDirection);
            }
        }

        /// <summary>
        /// Lateral and height difference of the masters' right rail to the other's right or left rail,
        /// depending on track direction.
        /// </summary>
        public CoordinateOffset DeltaRightRailAtInnerEdge
        {
            get
            {
                // This mirrors the left-rail case: the other's left rail is used when the tracks
                // run opposite ways.
                var rPos = this.IsSameDirection ? _projectedRight.RightRailAtInnerEdge : _projectedRight.LeftRailAtInnerEdge;
                return Delta(_projectedRight.MeasureOffset(rPos, PerpendicularToGradient, PerpendicularToCant), this.IsSameDirection);
            }
        }

        /// <summary> Inclination difference in radiants </summary>
        public double DeltaInclination
        {
            get
            {
                // Only the inclination of the center projection is compared.
                var mInc = _master.Inclination;
                var oInc = _projectedCenter.Inclination;
                // Inclination changes sign when a track is viewed from its other end, so opposite
                // tracks are summed. Example: master 0.10 rad and an opposite other of −0.10 rad
                // give 0.0.
                return Delta(mInc, oInc, this.IsSameDirection);
            }
        }

        /// <summary> Cant difference in meters </summary>
        public double DeltaSignedCant
        {
            get
            {
                var mInc = _master.GetSignedCant();
                var oInc = _projectedCenter.GetSignedCant();
                // The same direction rule applies as for inclination. Example: same direction,
                // master 0.150 and other 0.140 give 0.010.
                return Delta(mInc, oInc, this.IsSameDirection);
            }
        }

        /// <summary> Gauge difference in meters </summary>
        public double DeltaGauge => Delta(_master.Gauge, _projectedCenter.Gauge, true);

        #endregion

        /// <summary> Returns a <see cref="System.String" /> that represents this instance. </summary>
        /// <returns> A <see cref="System.String" /> that represents this instance. </returns>
        public override string ToString()
        {
            var dir = this.IsSameDirection ? ">>" : "><";
            var cO = this.DeltaTrackCenter;

            // dq and dh are the center's lateral and height offsets, dc is the signed-cant
            // difference and dg the gauge difference, all in millimetres. The section format
            // prints zero as ±0; for example a lateral offset of 0.004 prints dq+4.
            return string.Format(NumberFormatInfo.InvariantInfo, "{0:F3}m {1} dq{2:+0;-0;±0}mm dh{3:+0;-0;±0}mm dc{4:+0;-0;±0}mm dg{5:+0;-0;±0}", LocalChainage, dir, cO.Lateral * 1000d, cO.Height * 1000d, this.DeltaSignedCant * 1000d, this.DeltaGauge * 1000d);
        }

        /// <summary>
        /// Compute delta value between two track infos.
        /// <Br/>The sign is inverted if <see cref="TrackInfoComparison.IsSameDirection"/> is false.
        /// </summary>
        private static CoordinateOffset Delta(CoordinateOffset off, bool isSameDirection)
        {
            // Only the lateral part flips, because the other track's right axis points the
            // opposite way while up is shared; the height is kept.
            return isSameDirection
                           ? off
                           : new CoordinateOffset(-off.Lateral, off.Height);
        }

        /// <summary>
        /// Compute delta value between two track infos.
        /// <Br/>The sign is inverted if <see cref="TrackInfoComparison.IsSameDirection"/> is false.
        /// </summary>
        private static double Delta(double masterValue, double otherValue, bool isSameDirection)
        {
            // Signed values measured along the track change sign on an opposite-running track, so
            // in that case they are added. DeltaGauge always passes true because gauge has no
            // direction: 1.440 − 1.435 = 0.005.
            return isSameDirection
                           ? masterValue - otherValue
                           : masterValue + otherValue;
        }

        /// <summary>
        /// Specify how to determine <see cref="TrackInfoComparison.HeightReferenceRail" />
        /// and <see cref="TrackInfoComparison.PositionReferenceRail" /> that are used for comparison.
        /// </summary>
        public enum Mode : byte
        {
            /// <summary>
            /// Determine height and position reference rail from the master skeleton.
            /// This is recommended, because it gives meaningful results for comparison,
            /// even if the master track is totaly within a switch region.
            /// </summary>
            HeightPosRefSideFromMaster = 0,

            /// <summary>
            /// Determine height and position reference rail from a projected rail of the other track info.
            /// <br/><b>WARNING: </b>This is not recommended, because the reference rails may become
            /// undetermined if the track is totaly within a switch region.
            /// </summary>
            HeightPosRefSideFromOther = 1
        }
    }

}
