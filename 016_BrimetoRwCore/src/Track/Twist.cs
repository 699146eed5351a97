/*
 * Computes track twist from cant values at chainage positions. The core formula compares the cant
 * at the end point with the cant expected there from a line through earlier points, evaluated a
 * twist base back. The obsolete overloads take the absolute cant change per meter by way of
 * inclination angles. CalculateSigned returns the signed cant change per meter between two track
 * evaluations. Cants are made comparable by flipping their sign where their height reference rail
 * differs from the one they are compared with.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.Track
{
    public static class Twist
    {
        #region Twist Core Formula

        /// <summary>
        /// Twist at C: seA and seB are negated if their height reference differs from C's, the line
        /// through A and B is evaluated at |C−A| − twistBase from A, and that value is subtracted
        /// from seC. Example: A at 0 m with 0.05, B at 10 m with 0.06, C at 20 m with 0.08 and
        /// twistBase 5 give 0.08 − (0.05 + 0.001·15) = 0.015. Equal stations divide by zero and
        /// give infinity or NaN, not an exception.
        /// </summary>
        public static double Calculate(double stationA, double seA, Side heightReferenceA,
            double stationB, double seB, Side heightReferenceB,
            double stationC, double seC, Side heightReferenceC, double cantBase, double twistBase)
        {
            double gradient1;
            double gradient2;
            if (!double.IsNaN(stationB))
            {
                var sideA = heightReferenceA == heightReferenceC ? 1 : -1;
                var sideB = heightReferenceB == heightReferenceC ? 1 : -1;
                seA *= sideA;
                seB *= sideB;
                gradient1 = Math.Abs(stationB - stationA);
                gradient2 = Math.Abs(stationC - stationA);
                return seC - (seA + ((seB - seA)/gradient1)*(gradient2 - twistBase));
            }
            else
            {
                // Two-point case: the line runs from A to C itself, so the result reduces to (seC
                // − seA)·twistBase/|C−A|. For example, 0.05 at 0 m, 0.06 at 10 m and twistBase 3
                // give 0.003.
                var sideA = heightReferenceA == heightReferenceC ? 1 : -1;
                seA *= sideA;
                gradient2 = Math.Abs(stationC - stationA);
                return seC - (seA + ((seC - seA)/gradient2)*(gradient2 - twistBase));
            }
        }

        public static double Calculate(double stationA, double seA, Side heightReferenceA,
            double stationB, double seB, Side heightReferenceB, double cantBase, double twistBase)
        {
            // The second point is passed as C, and NaN marks the missing middle point.
            return Calculate(stationA, seA, heightReferenceA,
                Double.NaN, Double.NaN, Side.Unknown,
                stationB, seB, heightReferenceB, cantBase, twistBase);
        }

        #endregion

        [Obsolete("S1123 DON'T KNOW WHY?")]
        public static double Calculate(double stationA, Side heightReferenceA, double cantA,
            double stationB, Side heightReferenceB, double cantB, double cantBase)
        {
            return Calculate(stationB - stationA, heightReferenceA, cantA, heightReferenceB, cantB, cantBase);
        }

        [Obsolete("S1123 DON'T KNOW WHY?")]
        public static double Calculate(double deltaStation, Side heightReferenceA, double cantA, Side heightReferenceB, double cantB, double cantBase)
        {
            if (heightReferenceA == Side.Unknown)
                throw new ArgumentException("HeightReferenceA");
            if (heightReferenceB == Side.Unknown)
                throw new ArgumentException("HeightReferenceB");
            // The inclination sign is positive for a left height reference and negative otherwise.
            // A cant larger than cantBase makes Asin return NaN.
            var inclinationA = Angle.FromRad((Math.Asin(cantA/cantBase))*(heightReferenceA == Side.Left ? 1 : -1));
            var inclinationB = Angle.FromRad((Math.Asin(cantB/cantBase))*(heightReferenceB == Side.Left ? 1 : -1));

            return Calculate(deltaStation, inclinationA, inclinationB, cantBase);
        }

        [Obsolete("S1123 DON'T KNOW WHY?")]
        public static double Calculate(double stationA, Angle inclinationA,
            double stationB, Angle inclinationB, double cantBase)
        {
            return Calculate(stationB - stationA, inclinationA, inclinationB, cantBase);
        }

        [Obsolete("S1123 DON'T KNOW WHY?")]
        public static double Calculate(double deltaStation, Angle inclinationA, Angle inclinationB, double cantBase)
        {
            // Since sin(asin(x)) = x, this equals the absolute difference of the signed cants
            // divided by deltaStation. For example, 0.06 and 0.03, both on the left, over 10 m
            // give 0.003. The assert only fires in debug builds.
            var result = Math.Abs((Math.Sin(inclinationB.Rad) - Math.Sin(inclinationA.Rad))*cantBase/deltaStation);
            Debug.Assert(!double.IsNaN(result), "!double.IsNan(result)");
            return result;
        }

        /// <summary>
        /// Signed (prefixed) value of twist as integrated change of inclination over the chainage between reference points.
        /// </summary>
        /// <exception cref="ArgumentNullException">One or both track info parameter are null.</exception>
        /// <exception cref="ArithmeticException">Evaluated points are in same chainage location.</exception>
        public static double CalculateSigned(ITrackInfo current, ITrackInfo next)
        {
            // Uses the signed cants, so the result keeps its direction. For example, a change from
            // 0.05 to 0.08 over 30 m gives 0.001.
            if (current == null || next == null)
                throw new ArgumentNullException();
            var d = next.InternalStation - current.InternalStation;
            // next must lie more than 1 mm beyond current; reversed order also throws.
            if (d <= 0.001)
                throw new ArithmeticException(string.Format(NumberFormatInfo.InvariantInfo, "delta chainage is {0:F3}m", d));
            var dc = next.GetSignedCant() - current.GetSignedCant();
            return dc/d;
        }
    }
}
