/*
 * Stores every value of a TrafoResult as a plain auto-property, so any member can be read or
 * written. The constructor sets every number to NaN, every direction to NULL and every point to a
 * fresh AIPoint, so a new result reads as "nothing computed" rather than as zero. Clone builds a
 * new instance and replaces each point with a copy through the AIPoint Clone extension. Each
 * number and direction is copied across. A cloned result can then be changed without affecting the
 * original.
 */
using System;

namespace ASTCalc
{
    /// <summary>
    /// Gibt zu einem Gleispunkt die zugehörigen
    /// Abszisse und den zugrundeliegenden ortsfesten Grundpunktes an
    /// </summary>
    public sealed class TrafoResultFull : TrafoResult
    {
        /// <summary>
        /// Every numeric value starts as NaN so that callers can use double.IsNaN to tell unset
        /// values from real zero deviations.
        /// </summary>
        public TrafoResultFull()
        {
            Cant = Double.NaN;
            Lateral = Double.NaN;
            RefLateral = Double.NaN;
            Gauge = Double.NaN;
            RefCant = Double.NaN;
            RefGauge = Double.NaN;
            Station = Double.NaN;
            StationOnChainage = Double.NaN;
            SlopeLateral = Double.NaN;
            RefSlopeLateral = Double.NaN;

            // The points are first set to null and then replaced a few lines down, so after
            // construction they always hold empty AIPoint objects.
            PointLeft = null;
            PointRight = null;
            LinePoint = null;
            RefPointLeft = null;
            RefPointRight = null;
            RefLinePoint = null;

            CrossDistanceMP = Double.NaN;
            SlopeCrossDistanceMP = Double.NaN;
            SlopeHeightOverCrossRaillineMP = Double.NaN;

            // A fresh empty point is created for each slot, so a default result never shares point
            // instances with another one.
            PointLeft = new AIPoint();
            PointRight = new AIPoint();
            LinePoint = new AIPoint();
            RefPointLeft = new AIPoint();
            RefPointRight = new AIPoint();
            RefLinePoint = new AIPoint();
            HeightRefLine = Direction.NULL;
            PositionRefLine = Direction.NULL;

            // The measured point is built with NaN coordinates and height, matching the "not
            // computed" state of the numeric values.
            MeasuredPoint = new AIPoint()
            {
                Name = String.Empty,
                East = Double.NaN,
                North = Double.NaN,
                Elevation = Double.NaN,
                TH = Double.NaN,
            };

            DeltaH = Double.NaN;
        }

        /// <summary>
        /// Höhenabweichung gegen die ber. Solllage
        /// </summary>
        public override double DeltaH { get; set; }

        /// <summary>
        /// Eingabepkt (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public override AIPoint MeasuredPoint { get; set; }

        /// <summary>
        /// Abszisse
        /// </summary>
        public override double Station { get; set; }

        /// <summary>
        /// Pkt. auf der THA koordinativ
        /// </summary>
        public override AIPoint LinePoint { get; set; }

        /// <summary>
        /// Pkt. auf der Referenztrasse koordinativ
        /// </summary>
        public override AIPoint RefLinePoint { get; set; }

        /// <summary>
        /// Pkt. links etc.
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public override AIPoint PointLeft { get; set; }
        public override AIPoint PointRight { get; set; }
        public override AIPoint RefPointLeft { get; set; }
        public override AIPoint RefPointRight { get; set; }

        /// <summary>
        /// Pos.-Abw. li,re ermittelt aus Koords.
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public override double Lateral { get; set; }
        public override double RefLateral { get; set; }

        /// <summary>
        /// Relative Abweichung LinksSchiene
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public override double SlopeLateral { get; set; }
        public override double RefSlopeLateral { get; set; }

        /// <summary>
        /// Eigentlicher Querabstand des Pkts. zur geplanten Lage.
        /// Keine Standard SOKOLDATA Größe.
        /// Eigener Parameter nur zur Besonderen Verwendung.
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public override double CrossDistanceMP { get; set; }
        /// <summary>
        /// Eigentlicher Querabstand des Pkts. zur geplanten Lage. Relativ zu MP.
        /// Keine Standard SOKOLDATA Größe.
        /// Eigener Parameter nur zur Besonderen Verwendung.
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public override double SlopeCrossDistanceMP { get; set; }
        /// <summary>
        /// Relative Höhe von Gleispkt. über Schp. Von ist-Pkt.
        /// Keine Standard SOKOLDATA Größe.
        /// Eigener Parameter nur zur Besonderen Verwendung.
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public override double SlopeHeightOverCrossRaillineMP { get; set; }

        /// <summary>
        /// Überhöhung
        /// </summary>
        public override double Cant { get; set; }
        public override double RefCant { get; set; }

        /// <summary>
        /// SW
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public override double Gauge { get; set; }
        public override double RefGauge { get; set; }

        /// <summary>
        /// Abszisse relativ zur Trasse
        /// (identisch mit Station bei normalen Trassen)
        /// </summary>
        public override double StationOnChainage { get; set; }

        /// <summary>
        /// Höhenunterschied entsteht bei
        /// </summary>
        public override Direction HeightRefLine { get; set; }

        /// <summary>
        /// Seite der ortsfesten Bezugspkte für Spurweitenbestimmung
        /// </summary>
        public override Direction PositionRefLine { get; set; }

        /// <summary>
        /// The object initializer runs after the constructor, so each default value is overwritten
        /// by the source value. A null point in the source stays null, because the Clone extension
        /// returns null for null. Numbers and directions are value types, so assigning them copies
        /// them.
        /// </summary>
        public override TrafoResult Clone()
        {
            return new TrafoResultFull()
            {
                RefLinePoint = this.RefLinePoint.Clone(),
                RefPointLeft = this.RefPointLeft.Clone(),
                RefPointRight = this.RefPointRight.Clone(),
                LinePoint = this.LinePoint.Clone(),
                PointLeft = this.PointLeft.Clone(),
                PointRight = this.PointRight.Clone(),
                MeasuredPoint = this.MeasuredPoint.Clone(),

                Cant = this.Cant,
                CrossDistanceMP = this.CrossDistanceMP,
                DeltaH = this.DeltaH,
                Gauge = this.Gauge,
                HeightRefLine = this.HeightRefLine,
                Lateral = this.Lateral,
                PositionRefLine = this.PositionRefLine,
                RefCant = this.RefCant,
                RefGauge = this.RefGauge,
                RefLateral = this.RefLateral,
                SlopeCrossDistanceMP = this.SlopeCrossDistanceMP,
                SlopeHeightOverCrossRaillineMP = this.SlopeHeightOverCrossRaillineMP,
                SlopeLateral = this.SlopeLateral,
                RefSlopeLateral = this.RefSlopeLateral,
                Station = this.Station,
                StationOnChainage = this.StationOnChainage
            };
        }
    }
}
