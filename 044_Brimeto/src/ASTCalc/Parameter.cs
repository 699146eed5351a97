/*
 * Holds the fixed setup values for one measuring run: base cant, nominal gauge, the
 * gauge-measuring offset toward the fixed point, the lateral and vertical offsets of the prism,
 * and which side of the line the prism carrier and the fixed point are on. Each constructor fills
 * a different subset and sets every value it does not receive to NaN, so NaN is the marker for
 * "not given". The sides are never left unset; the default constructor puts both on LEFT.
 */
using System;

namespace ASTCalc
{
    public class Parameter
    {
        /// <summary>
        /// Everything numeric is NaN and both sides default to LEFT, so a caller must set the sides
        /// itself if the track is worked from the right.
        /// </summary>
        public Parameter()
        {
            BaseCant = Double.NaN;
            NormGauge = Double.NaN;
            LineOffset = Double.NaN;
            LateralOffset = Double.NaN;
            VerticalOffset = Double.NaN;
            PrismSide = Direction.LEFT;
            FixSide = Direction.LEFT;
        }
        /// <summary>
        /// Prism-offset form: lateral and vertical offsets are given, but LineOffset stays NaN.
        /// </summary>
        public Parameter(
            double baseCant,
            double normGauge,
            double lateralOffset,
            double verticalOffset,
            Direction prismSide,
            Direction fixSide)
        {
            BaseCant = baseCant;
            NormGauge = normGauge;
            LineOffset = Double.NaN;
            LateralOffset = lateralOffset;
            VerticalOffset = verticalOffset;
            PrismSide = prismSide;
            FixSide = fixSide;

        }
        /// <summary>
        /// Full form that sets all five numeric values. Example: (0, 1435, 50, 200, 120, LEFT,
        /// RIGHT) leaves no value as NaN.
        /// </summary>
        public Parameter(
            double baseCant,
            double normGauge,
            double lineOffset,
            double lateralOffset,
            double verticalOffset,
            Direction prismSide,
            Direction fixSide)
        {
            BaseCant = baseCant;
            NormGauge = normGauge;
            LineOffset = lineOffset;
            LateralOffset = lateralOffset;
            VerticalOffset = verticalOffset;
            PrismSide = prismSide;
            FixSide = fixSide;

        }
        /// <summary>
        /// Gauge-offset form: LineOffset is given, while both prism offsets stay NaN.
        /// </summary>
        public Parameter(
            double baseCant,
            double normGauge,
            double lineOffset,
            Direction prismSide,
            Direction fixSide)
        {
            BaseCant = baseCant;
            NormGauge = normGauge;
            LineOffset = lineOffset;
            LateralOffset = Double.NaN;
            VerticalOffset = Double.NaN;
            PrismSide = prismSide;
            FixSide = fixSide;
        }

        /// <summary>
        /// Überhöhung                  mm
        /// </summary>
        public double BaseCant { get; set; }
        /// <summary>
        /// Spurweite nach Norm         mm
        /// </summary>
        public double NormGauge { get; set; }
        /// <summary>
        /// Offset für Spurweitenmessung Richtung Fixpkt.
        /// </summary>
        public double LineOffset { get; set; }
        /// <summary>
        /// Querentfernung vom Prismenträger zum Richtungspunkt         mm
        /// </summary>
        public double LateralOffset { get; set; }
        /// <summary>
        /// Höhenunterschied vom Nivellementsprisma zum Schienenkopf    mm
        /// </summary>
        public double VerticalOffset { get; set; }
        /// <summary>
        /// Seite des Prismenträgers bezogen auf die Strecke
        /// </summary>
        public Direction PrismSide { get; set; }
        /// <summary>
        /// Seite des Fixpkts. bezogen auf die Strecke
        /// </summary>
        public Direction FixSide { get; set; }

    }
}
