/*
 * A lightweight TrafoResult built from a TrafoRecord that stores only the reference-line values:
 * station, chainage station, reference point, reference cant, reference gauge and the two
 * reference directions. Every measured-side member throws NotSupportedException on read and write,
 * so it may only be used where the code touches the reference values. Cant and Gauge are the
 * exceptions. They read back RefCant and RefGauge, and writing them throws. Clone copies the
 * stored values and clones the reference point.
 */
using System;

namespace ASTCalc
{
    public sealed class TrafoResultMinimal : TrafoResult
    {

        /// <summary>
        /// Throws ArgumentNullException for a null record. The reference point is cloned so that
        /// the result does not share it with the record, and the record's directions are mapped to
        /// this library's Direction.
        /// </summary>
        internal TrafoResultMinimal(TrafoRecord r)
        {
            if (r == null)
                throw new ArgumentNullException(nameof(r));
            this.Station = r.Station;
            this.StationOnChainage = r.StationOnChainage;
            this.RefLinePoint = r.RefLinePoint.Clone();
            this.RefCant = r.RefCant;
            this.RefGauge = r.RefGauge;
            this.HeightRefLine = Convert(r.HeightRefLine);
            this.PositionRefLine = Convert(r.PositionRefLine);
        }

        /// <summary>
        /// Copy constructor used by Clone. The directions are already of the right type, so they
        /// are copied without conversion.
        /// </summary>
        private TrafoResultMinimal(TrafoResultMinimal r)
        {
            if (r == null)
                throw new ArgumentNullException(nameof(r));
            this.Station = r.Station;
            this.StationOnChainage = r.StationOnChainage;
            this.RefLinePoint = r.RefLinePoint.Clone();
            this.RefCant = r.RefCant;
            this.RefGauge = r.RefGauge;
            this.HeightRefLine = r.HeightRefLine;
            this.PositionRefLine = r.PositionRefLine;
        }

        public override TrafoResult Clone()
        {
            return new TrafoResultMinimal(this);
        }

        /// <summary>
        /// Maps left, right and NULL one to one, and any other value becomes NULL instead of
        /// throwing.
        /// </summary>
        static Direction Convert(SurvComCE.Berechnung.CTrasse.Direction d)
        {
            switch (d)
            {
                case SurvComCE.Berechnung.CTrasse.Direction.left:
                    return Direction.LEFT;
                case SurvComCE.Berechnung.CTrasse.Direction.NULL:
                    return Direction.NULL;
                case SurvComCE.Berechnung.CTrasse.Direction.right:
                    return Direction.RIGHT;
                default:
                    return Direction.NULL;
            }
        }

        public override double Station { get; set; }

        public override double StationOnChainage { get; set; }

        public override AIPoint RefLinePoint { get; set; }

        public override double RefCant { get; set; }

        public override double RefGauge { get; set; }

        public override Direction HeightRefLine { get; set; }

        public override Direction PositionRefLine { get; set; }

        /// <summary>
        /// Everything below, up to Cant, is not stored by this type. Both reading and writing it
        /// throw, so callers must check for TrafoResultFull first.
        /// </summary>
        public override double DeltaH
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override AIPoint MeasuredPoint
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override AIPoint LinePoint
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override AIPoint PointLeft
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override AIPoint PointRight
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override AIPoint RefPointLeft
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override AIPoint RefPointRight
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override double Lateral
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override double RefLateral
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override double SlopeLateral
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override double RefSlopeLateral
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override double CrossDistanceMP
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override double SlopeCrossDistanceMP
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override double SlopeHeightOverCrossRaillineMP
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }



        /// <summary>
        /// Reads return the reference cant, so code that only reads Cant keeps working. Setting it
        /// throws.
        /// </summary>
        public override double Cant
        {
            get => this.RefCant;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Reads return the reference gauge in the same way. Setting it throws.
        /// </summary>
        public override double Gauge
        {
            get => this.RefGauge;
            set => throw new NotSupportedException();
        }
    }
}
