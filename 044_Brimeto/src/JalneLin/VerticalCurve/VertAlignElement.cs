/*
 * Holds one vertical alignment point with its height, its radius and the rounding values computed
 * for it. These are the curve start and end, the grades on both sides in per mille and, for
 * circular roundings, the circle centre. All values are settable, so VertAlignCalculator can
 * create the element with NaN placeholders and fill them in later. Contains and ToString read the
 * values back.
 */
using Brimeto.Rw.JalneLin.Common;

namespace JalneLin.VerticalCurve
{
    public class VertAlignElement
    {
        public VertAlignElement(double chainagePVI, double elevationPVI, double radius, bool rounded,
            double chainageCurveStart, double elevationCurveStart, double slopeLeft,
            double chainageCurveEnd, double elevationCurveEnd, double slopeRight,double chainageCircleCenter,
            double elevationCircleCenter)
        {
            ChainagePVI = chainagePVI;
            ElevationPVI = elevationPVI;
            Radius = radius;
            Rounded = rounded;
            ChainageCurveStart = chainageCurveStart;
            ElevationCurveStart = elevationCurveStart;
            SlopeLeft = slopeLeft;
            ChainageCurveEnd = chainageCurveEnd;
            ElevationCurveEnd = elevationCurveEnd;
            SlopeRight = slopeRight;
            ChainageCircleCenter = chainageCircleCenter;
            ElevationCircleCenter = elevationCircleCenter;
        }

        public double ChainagePVI { get; set; }
        public double ElevationPVI { get; set; }
        /// <summary>
        /// Its magnitude is the rounding radius. For circular roundings the sign puts the centre
        /// above the curve when positive and below it when negative.
        /// </summary>
        public double Radius { get; set; }
        public bool Rounded { get; set; }
        public double ChainageCurveStart  { get; set; }
        public double ElevationCurveStart { get; set; }
        /// <summary>
        /// Grades here and in SlopeRight are in per mille; NaN means no neighbour on that side.
        /// </summary>
        public double SlopeLeft { get; set; }
        public double ChainageCurveEnd { get; set; }
        public double ElevationCurveEnd { get; set; }
        public double SlopeRight { get; set; }
        public double ChainageCircleCenter { get; set; }
        public double ElevationCircleCenter { get; set; }

        /// <summary>
        /// Inclusive range test. Any NaN among the chainage or the curve limits gives false, which
        /// is how points without a rounding are skipped.
        /// </summary>
        public bool Contains(double chainage)
        {
            if (double.IsNaN(chainage) || double.IsNaN(ChainageCurveStart) || double.IsNaN(ChainageCurveEnd))
            {
                return false;
            }

            return chainage >= ChainageCurveStart && chainage <= ChainageCurveEnd;
        }

        /// <summary>
        /// Writes one fixed-width line per element, with the columns in the order of the
        /// constructor parameters and the grades marked in per mille.
        /// </summary>
        public override string ToString()
        {
            return $"{Format.lockRight(ChainagePVI, 4, 12)} " +
                   $"{Format.lockRight(ElevationPVI, 4, 10)} " +
                   $"{Format.lockRight(Radius, 4, 12)} " +
                   $"{Rounded.ToString().PadLeft(8, ' ')} " +
                   $"{Format.lockRight(ChainageCurveStart, 4, 12)} " +
                   $"{Format.lockRight(ElevationCurveStart, 4, 10)} " +
                   $"{Format.lockRight(SlopeLeft, 4, 9) + " [‰]"} " +
                   $"{Format.lockRight(ChainageCurveEnd, 4, 12)} " +
                   $"{Format.lockRight(ElevationCurveEnd, 4, 10)} " +
                   $"{Format.lockRight(SlopeRight, 4, 9) + " [‰]"} " +
                   $"{Format.lockRight(ChainageCircleCenter, 4, 12)} " +
                   $"{Format.lockRight(ElevationCircleCenter, 4, 10)}";
        }
    }

}
