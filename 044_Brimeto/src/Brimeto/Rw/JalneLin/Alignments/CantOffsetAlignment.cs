/*
 * Extends the precamber alignment so that per-station height offsets of the two rails shift the
 * track axis and change its cant. Align2Cart first takes the precamber result. It then looks up
 * the offset item closest to the result station and builds a local track frame at that station.
 * The frame comes from the axis direction sampled 0.1 along the station and a pitch derived from
 * the cant. A nested transform shifts the reference-line point by the mean rail offset along that
 * frame's third axis and adds the item's delta cant. GetCant applies the same delta so that cant
 * queries agree with transformed points. The reverse transformation is not supported.
 */
namespace Brimeto.Rw.JalneLin.Alignments
{
    using ASTCalc;
    using SurvComCE;
    using SurvComCE.Berechnung;
    using System;
    using System.Collections.Generic;
    using Brimeto.Rw.Core;
    using Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset;
    using Brimeto.Rw.Core.VectorMath;
    using Brimeto.Rw.JalneLin;
    using Brimeto.Rw.JalneLin.Interfaces;

    /// <summary>
    /// Corrections stay switched off whenever no offset metadata was supplied, whatever
    /// IsCantOffsetEnabled is set to.
    /// </summary>
    internal class CantOffsetAlignment : PrecamberAlignment
    {
        /// <summary>
        /// May be null; every lookup through it is guarded by IsCantOffsetEnabled, which checks
        /// this field.
        /// </summary>
        private readonly TrackHeightOffsetMetadata _offsets;

        /// <summary>
        /// Only a requested switch; the effective state also needs _offsets.
        /// </summary>
        private bool _isEnabled;

        protected CantOffsetAlignment()
        {
        }

        internal CantOffsetAlignment(bool indBerKmtr, bool gradBezugZuKmtr, bool berSenkGrad, bool ueBezugZuKmtr, bool berSenkZurUe, bool gaugeExtZuKmtr, string horAlignmentFile, string horAlignmentKmFile, string vertAlignmentFile, string cantAlignmentFile, string gaugeExtFile, VerticalCurveType verticalCurveTyp, double maxOffsetValue, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets) : base(indBerKmtr, gradBezugZuKmtr, berSenkGrad, ueBezugZuKmtr, berSenkZurUe, gaugeExtZuKmtr, horAlignmentFile, horAlignmentKmFile, vertAlignmentFile, cantAlignmentFile, gaugeExtFile, verticalCurveTyp, maxOffsetValue, precamber)
        {
            this._offsets = heightOffsets;
            // Offsets are applied by default whenever metadata is given; callers may later turn
            // them off through the property.
            this.IsCantOffsetEnabled = heightOffsets != null;
        }

        internal CantOffsetAlignment(global::JalneLin.AlignmentFiles files, AlignmentSettings settings, List<IPrecamberRecord> precamber, TrackHeightOffsetMetadata heightOffsets) : base(settings.IndirectCalculation, files.VerticalRefersToChainage, settings.PerpendicularToGradient, files.CantRefersToChainage, settings.PerpendicularToCant, files.GaugeExtensionRefersToChainage, files.HorizontalFile, files.ChainageFile, files.VerticalFile, files.CantFile, files.GaugeExtensionFile, settings.VerticalCurveType, settings.MaxOffsetValue, precamber)
        {
            this._offsets = heightOffsets;
            this.IsCantOffsetEnabled = heightOffsets != null;
        }

        internal bool IsCantOffsetEnabled
        {
            // Setting true without metadata has no effect, because this getter also requires
            // _offsets to be non-null.
            get => 
                (this._isEnabled && (this._offsets != null));
            set => 
                this._isEnabled = value;
        }

        internal TrackHeightOffsetMetadata MetaData =>
            this._offsets;

        public override ASTCalc.TrafoResult Align2Cart(double internalChainage, double lateral, double height, double refGauge, double incBase)
        {
            // The precamber correction in the base runs first, so the cant offset is applied on
            // top of an already precambered point.
            ASTCalc.TrafoResult tr = base.Align2Cart(internalChainage, lateral, height, refGauge, incBase);
            // incBase doubles as the cant base for the pitch angle in GetTrackSystem.
            this.TryTransform(tr, incBase);
            return tr;
        }

        public override ASTCalc.TrafoResult Cart2Align(ASTCalc.Measurement m, double refGauge, double incBase) => 
            throw new NotSupportedException();

        public override ASTCalc.TrafoResult Cart2Align(ASTCalc.Measurement m, ASTCalc.Parameter p) => 
            throw new NotSupportedException();

        public override double GetCant(double chainageOnAxis, ASTCalc.Direction direction)
        {
            double baseCant = base.GetCant(chainageOnAxis, direction);
            // When disabled, the base cant is returned unchanged, including for the direction
            // combinations that return zero below.
            if (!this.IsCantOffsetEnabled)
            {
                return baseCant;
            }
            // isRequestedNotLeft is true for any direction other than LEFT.
            bool isRequestedNotLeft = direction != ASTCalc.Direction.LEFT;
            bool isLeft = base.HeightReferenceRail(chainageOnAxis) == ASTCalc.Direction.LEFT;
            // Zero is returned when the requested direction and the height reference rail are both
            // LEFT or both not LEFT. A delta is added only in the mixed case, for example RIGHT
            // requested with a LEFT height reference rail.
            if (isLeft != isRequestedNotLeft)
            {
                return 0.0;
            }
            // With no offset item for the station, the plain base cant is kept.
            if (!this.TryGetOffsets(chainageOnAxis, out TrackHeightOffsetMetadataItem offsets))
            {
                return baseCant;
            }
            // The delta is chosen by which rail is the height reference, matching the choice made
            // in CantOffsetTransform.Apply.
            double deltaCant = offsets.GetDeltaCant(isLeft);
            return (baseCant + deltaCant);
        }

        /// <summary>
        /// Returns a unit vector along increasing station, from a forward difference over 0.1 or,
        /// if that point cannot be computed, from a backward difference.
        /// </summary>
        private Vector3D GetTrackDirection(double localStation)
        {
            Point3D endPoint;
            SurvComCE.CCommon.Coo3D result = new SurvComCE.CCommon.Coo3D();
            double bearing = double.NaN;
            // A nonzero return code from berechnePunkt means the point could not be computed;
            // failing at the station itself is reported with the station in invariant format.
            if (Axis.berechnePunkt(localStation, result, ref bearing) != 0)
            {
                throw new ArgumentException(localStation.ToString(global::System.Globalization.NumberFormatInfo.InvariantInfo));
            }
            Point3D begPoint = new Point3D(result.dEast, result.dNorth, result.dHeight);
            if (Axis.berechnePunkt(localStation + 0.1, result, ref bearing) == 0)
            {
                endPoint = new Point3D(result.dEast, result.dNorth, result.dHeight);
                return new Vector3D(begPoint, endPoint).Normalize();
            }
            // Near the end of the axis the forward point can fail. The vector then runs from
            // station minus 0.1 to the station, so it still points forward.
            if (Axis.berechnePunkt(localStation - 0.1, result, ref bearing) == 0)
            {
                endPoint = new Point3D(result.dEast, result.dNorth, result.dHeight);
                return new Vector3D(endPoint, begPoint).Normalize();
            }
            throw new GedoException("C0CC834F-FCF8-4D05-A2EA-898FF3CDAF7E", "failed to calculate track direction at " + localStation);
        }

        /// <summary>
        /// The pitch is the cant angle asin(RefCant / cantBase), negated for a LEFT height
        /// reference rail. For example, RefCant 0.15 with cantBase 1.5 gives asin(0.1) ≈ 0.1002, or
        /// -0.1002 on the left. A cant larger than cantBase yields NaN.
        /// </summary>
        private CoordinateSystem3D GetTrackSystem(ASTCalc.TrafoResult tr, double cantBase)
        {
            Vector3D trackDirection = this.GetTrackDirection(tr.Station);
            double pitch = 0.0;
            if (tr.HeightRefLine == ASTCalc.Direction.LEFT)
            {
                pitch = -Math.Asin(tr.RefCant / cantBase);
            }
            else
            {
                pitch = Math.Asin(tr.RefCant / cantBase);
            }
            return new CoordinateSystem3D(trackDirection, pitch);
        }

        private bool TryGetOffsets(ASTCalc.TrafoResult tr, out TrackHeightOffsetMetadataItem offsets)
        {
            // A null result counts as having no offsets, so TryTransform leaves it untouched.
            if (tr != null)
            {
                return this.TryGetOffsets(tr.Station, out offsets);
            }
            offsets = null;
            return false;
        }

        private bool TryGetOffsets(double localStation, out TrackHeightOffsetMetadataItem offsets)
        {
            // A NaN station has no closest item. Otherwise a null item from GetClosestItem also
            // means no offsets.
            if (!double.IsNaN(localStation))
            {
                offsets = this._offsets.GetClosestItem(localStation);
                return (offsets != null);
            }
            offsets = null;
            return false;
        }

        private void TryTransform(ASTCalc.TrafoResult tr, double cantBase)
        {
            if (this.IsCantOffsetEnabled)
            {
                TrackHeightOffsetMetadataItem offsets;
                // The frame and transform are built only when an item exists, so GetTrackDirection
                // never throws for stations without offsets.
                if (this.TryGetOffsets(tr, out offsets))
                {
                    CantOffsetTransform transform = new CantOffsetTransform(this.GetTrackSystem(tr, cantBase), offsets);
                    transform.Apply(tr);
                }
            }
        }

        /// <summary>
        /// Applies one offset item to one result: the axis point is translated in the plane, and
        /// the cant is adjusted.
        /// </summary>
        private sealed class CantOffsetTransform
        {
            private readonly TrackHeightOffsetMetadataItem _offsets;
            private readonly Vector3D _translation;

            public CantOffsetTransform(CoordinateSystem3D system, TrackHeightOffsetMetadataItem offsets)
            {
                Vector3D axis = system.Axis3;
                this._offsets = offsets;
                // The shift is minus the mean of both rail offsets along Axis3. For example,
                // OffsetLeft 0.004 and OffsetRight 0.002 give a mean of 0.003 and a translation of
                // -0.003·Axis3.
                double meanOffset = (0.5 * offsets.OffsetLeft) + (0.5 * offsets.OffsetRight);
                this._translation = -meanOffset * axis;
            }

            internal void Apply(ASTCalc.TrafoResult tr)
            {
                if (tr != null)
                {
                    // The point is shifted before the cant changes; the translation itself was
                    // fixed in the constructor from the frame's pre-offset cant.
                    tr.RefLinePoint = this.TransformAxis(tr.RefLinePoint);
                    double deltaCant = this._offsets.GetDeltaCant(tr.HeightRefLine == ASTCalc.Direction.LEFT);
                    tr.RefCant += deltaCant;
                }
            }

            /// <summary>
            /// Only East and North take the translation. Elevation, Name and TH are copied from the
            /// input point, so any vertical part of the shift is dropped. A null point stays null.
            /// </summary>
            private ASTCalc.AIPoint TransformAxis(ASTCalc.AIPoint point)
            {
                if (point == null)
                {
                    return null;
                }
                Point3D shiftedPoint = new Point3D(point.East, point.North, point.Elevation);
                shiftedPoint += this._translation;
                return new ASTCalc.AIPoint(point.Name, shiftedPoint.X, shiftedPoint.Y, point.Elevation, point.TH);
            }
        }
    }
}
