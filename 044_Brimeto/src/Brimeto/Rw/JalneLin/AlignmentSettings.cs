/*
 * Holds the choices that decide which alignment calculator the factory builds and how it computes.
 * These are the track standard, the vertical curve type, whether computation is indirect and
 * perpendicular to gradient or cant, and the maximum offset. Most values are fixed at
 * construction. FinnlandRailHeightOffset and Db2020FieldSide stay settable, and a non-NaN
 * FinnlandRailHeightOffset switches the factory to the Finland calculator.
 */
using System;
using ASTCalc;
using Brimeto.Rw.Core;

namespace Brimeto.Rw.JalneLin
{
    public partial class AlignmentSettings
    {
        /// <summary>
        /// FinnlandRailHeightOffset starts as NaN, so the Finland calculator is only chosen after a
        /// caller sets it. The field side is Right for DB2020 and Left for every other track type.
        /// </summary>
        public AlignmentSettings(TrackType trackType, VerticalCurveType verticalCurveType,
            bool indirectCalculation, bool perpendicularToGradient, bool perpendicularToCant,
            double maxOffsetValue)
        {
            this.TrackType = trackType;
            this.VerticalCurveType = verticalCurveType;
            this.IndirectCalculation = indirectCalculation;
            this.PerpendicularToGradient = perpendicularToGradient;
            this.PerpendicularToCant = perpendicularToCant;
            this.MaxOffsetValue = maxOffsetValue;
            this.FinnlandRailHeightOffset = Double.NaN;
            Db2020FieldSide = trackType == TrackType.DB2020 ? Core.Side.Right : Core.Side.Left;
        }

        /// <summary>
        /// Short form with defaults: indirect calculation on, both perpendicular options off, and a
        /// maximum offset of 100.
        /// </summary>
        public AlignmentSettings(TrackType trackType, VerticalCurveType verticalCurveType)
            : this(trackType, verticalCurveType, true, false, false, DefaultMaxOffset)
        {
        }

        public const double DefaultMaxOffset = 100;

        public TrackType TrackType { get; private set; }
        public VerticalCurveType VerticalCurveType { get; private set; }
        public bool IndirectCalculation { get; private set; }
        public bool PerpendicularToGradient { get; private set; }
        public bool PerpendicularToCant { get; private set; }
        public double MaxOffsetValue { get; private set; }
        /// <summary>
        /// Settable, so the side chosen from the track type in the constructor can be overridden
        /// afterwards.
        /// </summary>
        public Core.Side Db2020FieldSide { get; set; }

        public double FinnlandRailHeightOffset { get; set; }
    }
}
