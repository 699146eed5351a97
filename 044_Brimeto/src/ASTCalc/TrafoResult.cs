/*
 * Defines the abstract result of relating one surveyed track point to the alignment: its station,
 * the matching points on the planned and reference lines, the left and right rail points, lateral
 * and height deviations, cant, gauge and the sides the reference line applies to. Derived classes
 * decide how much of this they store. TrafoResultFull keeps every value, while TrafoResultMinimal
 * keeps only the reference values and throws on the rest. Any code that holds a TrafoResult should
 * therefore check which type it has before it reads the measured-side members. Clone must return a
 * copy that does not share point instances with the source.
 */
namespace ASTCalc
{
    /// <summary>
    /// Gibt zu einem Gleispunkt die zugehörigen
    /// Abszisse und den zugrundeliegenden ortsfesten Grundpunktes an
    /// </summary>
    public abstract class TrafoResult
    {
        /// <summary>
        /// Protected so that only derived result types can be built.
        /// </summary>
        protected TrafoResult()
        {
        }
        /// <summary>
        /// Höhenabweichung gegen die ber. Solllage
        /// </summary>
        public abstract double DeltaH { get; set; }

        /// <summary>
        /// Eingabepkt (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public abstract AIPoint MeasuredPoint { get; set; }

        /// <summary>
        /// Abszisse
        /// </summary>
        public abstract double Station { get; set; }

        /// <summary>
        /// Pkt. auf der THA koordinativ
        /// </summary>
        public abstract AIPoint LinePoint { get; set; }

        /// <summary>
        /// Pkt. auf der Referenztrasse koordinativ
        /// </summary>
        public abstract AIPoint RefLinePoint { get; set; }

        /// <summary>
        /// Pkt. links etc.
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public abstract AIPoint PointLeft { get; set; }
        /// <summary>
        /// Right-rail counterpart of PointLeft. The two Ref points are the same pair on the
        /// reference line.
        /// </summary>
        public abstract AIPoint PointRight { get; set; }
        public abstract AIPoint RefPointLeft { get; set; }
        public abstract AIPoint RefPointRight { get; set; }

        /// <summary>
        /// Pos.-Abw. li,re ermittelt aus Koords.
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public abstract double Lateral { get; set; }
        /// <summary>
        /// Lateral deviation measured against the reference line rather than the planned line.
        /// </summary>
        public abstract double RefLateral { get; set; }

        /// <summary>
        /// Relative Abweichung LinksSchiene
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public abstract double SlopeLateral { get; set; }
        /// <summary>
        /// Slope value relative to the reference line, paired with SlopeLateral.
        /// </summary>
        public abstract double RefSlopeLateral { get; set; }

        /// <summary>
        /// Eigentlicher Querabstand des Pkts. zur geplanten Lage.
        /// Keine Standard SOKOLDATA Größe.
        /// Eigener Parameter nur zur Besonderen Verwendung.
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public abstract double CrossDistanceMP { get; set; }
        /// <summary>
        /// Eigentlicher Querabstand des Pkts. zur geplanten Lage. Relativ zu MP.
        /// Keine Standard SOKOLDATA Größe.
        /// Eigener Parameter nur zur Besonderen Verwendung.
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public abstract double SlopeCrossDistanceMP { get; set; }
        /// <summary>
        /// Relative Höhe von Gleispkt. über Schp. Von ist-Pkt.
        /// Keine Standard SOKOLDATA Größe.
        /// Eigener Parameter nur zur Besonderen Verwendung.
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public abstract double SlopeHeightOverCrossRaillineMP { get; set; }

        /// <summary>
        /// Überhöhung
        /// </summary>
        public abstract double Cant { get; set; }
        /// <summary>
        /// Cant of the reference line at this station, as opposed to the measured Cant.
        /// </summary>
        public abstract double RefCant { get; set; }

        /// <summary>
        /// SW
        /// (ungültig bei Umbau aus EVENTLAGERECORD)
        /// </summary>
        public abstract double Gauge { get; set; }
        /// <summary>
        /// Gauge of the reference line at this station, as opposed to the measured Gauge.
        /// </summary>
        public abstract double RefGauge { get; set; }

        /// <summary>
        /// Abszisse relativ zur Trasse
        /// (identisch mit Station bei normalen Trassen)
        /// </summary>
        public abstract double StationOnChainage { get; set; }

        /// <summary>
        /// Höhenunterschied entsteht bei
        /// </summary>
        public abstract Direction HeightRefLine { get; set; }

        /// <summary>
        /// Seite der ortsfesten Bezugspkte für Spurweitenbestimmung
        /// </summary>
        public abstract Direction PositionRefLine { get; set; }

        /// <summary>
        /// Must return an independent copy. Both derived types clone their AIPoint members instead
        /// of sharing them.
        /// </summary>
        public abstract TrafoResult Clone();
    }
}
