/*
 * Turns the height points of an alignment into a list of vertical elements and works out the grade
 * on both sides of each point in per mille. For points with a radius it computes where the
 * rounding starts and ends, either as a parabola or as a circular arc. GenerateVertAlignElemList
 * fills the list the instance keeps, and each call clears the previous list. The elevation lookup
 * only reads that list, so it must be called after generation and returns NaN until at least three
 * points are loaded.
 */
using ASTCalc;
using System;
using System.Collections.Generic;
using Brimeto.Rw.JalneLin;
using SurvComCE.Berechnung;

namespace JalneLin.VerticalCurve
{
    public class VertAlignCalculator
    {
        /// <summary>
        /// Shared between generation and elevation lookup; it is never null, only cleared and
        /// refilled.
        /// </summary>
        private readonly List<VertAlignElement> _vertAlignElelmList;
        public VertAlignCalculator()
        {
            _vertAlignElelmList = new List<VertAlignElement>();
        }

        /// <summary>
        /// Returns false when fewer than two height points exist and true otherwise. With exactly
        /// two points no slope or rounding is computed, so all derived values stay NaN.
        /// </summary>
        public bool GenerateVertAlignElemList(CGedoCalc alignment, bool gradBezugZuKmtr, VerticalCurveType curveType)
        {
            if (null == alignment)
            {
                throw new ArgumentNullException();
            }

            _vertAlignElelmList.Clear();
            // A true gradBezugZuKmtr selects the heights of alignment.Kilometer instead of those
            // of alignment.Achse.
            List<CTrasse.ELEMENT_HOEHE> h = gradBezugZuKmtr ? alignment.Kilometer.H : alignment.Achse.H;
            int lenH = h.Count;
            bool rounded;
            for (int i = 0; i < lenH; i++)
            {
                CTrasse.ELEMENT_HOEHE hElemCurrent = h[i];
                // Radii within 1 mm of zero count as no rounding. The sign is kept because it
                // decides on which side the circle centre lies.
                rounded = Math.Abs(hElemCurrent.radius) > 0.001;
                // Derived values start as NaN so that Contains reports false for points that never
                // receive a rounding.
                VertAlignElement vAEnew = new VertAlignElement(hElemCurrent.station, hElemCurrent.hoehe, hElemCurrent.radius, rounded,
                    Double.NaN, Double.NaN, Double.NaN,Double.NaN,Double.NaN,Double.NaN,Double.NaN,Double.NaN);
                _vertAlignElelmList.Add(vAEnew);
            }

            if (_vertAlignElelmList.Count < 2)
            {
                return false;
            }

            if (_vertAlignElelmList.Count == 2)
            {
                return true;
            }

            // Berechnen der Steigungen rechts und links bez. PVI
            for (int j = 1; j < lenH - 1; j++)
            {
                VertAlignElement vaePrev = _vertAlignElelmList[j - 1];
                VertAlignElement vaeCurr = _vertAlignElelmList[j];
                VertAlignElement vaeNext = _vertAlignElelmList[j + 1];

                double incomingSlope, outgoingSlope, deltaElev;

                // The slope of the first segment is computed once and stored on both of its ends.
                // Later iterations reuse the previous point's SlopeRight, so each segment is
                // computed only once. Example: points at chainage 0 m, height 100 m and chainage
                // 200 m, height 102 m give 2 / 200 * 1000 = 10 ‰.
                if (j == 1)
                {
                    double deltaCIS1 = vaeCurr.ChainagePVI - vaePrev.ChainagePVI;
                    incomingSlope = (vaeCurr.ElevationPVI - vaePrev.ElevationPVI) / deltaCIS1 * 1000.0;// in ‰
                    vaeCurr.SlopeLeft = incomingSlope;
                    vaePrev.SlopeRight = incomingSlope;
                }
                else
                {
                    incomingSlope = vaePrev.SlopeRight;
                    vaeCurr.SlopeLeft = incomingSlope;
                }
                
                // Here incomingSlope holds the incoming grade and outgoingSlope the
                // outgoing one. Two points at the same chainage would divide by zero and yield
                // infinity or NaN.
                double deltaChain = vaeNext.ChainagePVI - vaeCurr.ChainagePVI;
                deltaElev = vaeNext.ElevationPVI - vaeCurr.ElevationPVI;
                outgoingSlope = deltaElev / deltaChain * 1000.0;// in ‰
                vaeCurr.SlopeRight = outgoingSlope;
                // The last point gets its incoming slope here. The first point's SlopeLeft and the
                // last point's SlopeRight stay NaN.
                if (j == lenH - 2)
                {
                    vaeNext.SlopeLeft = outgoingSlope;
                }

                //Falls das Element gerundet ist Werte für die Rundung berechnen
                if (vaeCurr.Rounded)
                {
                    if (curveType == VerticalCurveType.CIRCLE)
                    {
                        // Both angles are tangent inclinations in radians. Atan2 on the raw
                        // differences gives the same angle as Atan of the per mille slope as long
                        // as the chainage increases.
                        double alphaLeft = Math.Atan(incomingSlope / 1000);
                        double alphaRight = Math.Atan2(deltaElev, deltaChain);
                        CalculateCircularRounding(vaeCurr, incomingSlope, outgoingSlope, alphaLeft, alphaRight);
                    }
                    else
                    {
                        // The outgoing grade is passed first, matching the parameter order
                        // slopeRight, slopeLeft.
                        CalculateParabolaRounding(vaeCurr, outgoingSlope, incomingSlope);
                    }
                }
                
                
            }

            return true;
        }

        /// <summary>
        /// Berechnet die Parabelparameter
        /// </summary>
        /// <param name="roundedElement">Vertikalachsen Element mit Ausrundung</param>
        /// <param name="slopeRight">Neigung des Tangentenelement rechts</param>
        /// <param name="slopeLeft">Neigung des Tangentenelement links</param>
        private static void CalculateParabolaRounding(VertAlignElement roundedElement, double slopeRight, double slopeLeft)
        {
            // The tangent length is half the radius times the change of grade. Example: radius
            // 10000 with 10 ‰ in and -5 ‰ out gives |5000 * -0.015| = 75 m, so the curve runs from
            // PVI - 75 to PVI + 75. Its start lies 0.75 m below the PVI height and its end 0.375 m
            // below.
            double distance = Math.Abs(roundedElement.Radius / 2.0 * ((slopeRight - slopeLeft) / 1000.0));// als Abstand zum PVI
            roundedElement.ChainageCurveStart = roundedElement.ChainagePVI - distance;
            roundedElement.ChainageCurveEnd = roundedElement.ChainagePVI + distance;
            double deltaH = (roundedElement.ChainagePVI - roundedElement.ChainageCurveStart) * slopeLeft / 1000.0;// deltaH on left tangent
            roundedElement.ElevationCurveStart = roundedElement.ElevationPVI - deltaH;

            deltaH = (roundedElement.ChainageCurveEnd - roundedElement.ChainagePVI) * slopeRight / 1000.0;// deltaH on right tangent
            roundedElement.ElevationCurveEnd = roundedElement.ElevationPVI + deltaH;
        }
        /// <summary>
        /// Places a circular arc of the element's radius tangent to both grade lines and stores its
        /// end points and its centre.
        /// </summary>
        private static void CalculateCircularRounding(VertAlignElement roundedElement, double slopeLeft, double slopeRight, double alphaLeft, double alphaRight)
        {
            double alpha = alphaRight - alphaLeft;
            // The tangent length along each grade line is |R·tan(Δα/2)|, and multiplying by the
            // cosine of each inclination projects it onto the chainage axis. With R = -10000 and
            // grades of 10 ‰ and -5 ‰ this gives about 75 m, close to the parabola value.
            double distance = Math.Abs(roundedElement.Radius * Math.Tan(alpha / 2.0));
            roundedElement.ChainageCurveStart = roundedElement.ChainagePVI - distance * Math.Cos(alphaLeft);
            roundedElement.ChainageCurveEnd = roundedElement.ChainagePVI + distance * Math.Cos(alphaRight);

            double deltaH = (roundedElement.ChainagePVI - roundedElement.ChainageCurveStart) * slopeLeft / 1000.0;// deltaH on left tangent
            roundedElement.ElevationCurveStart = roundedElement.ElevationPVI - deltaH;

            deltaH = (roundedElement.ChainageCurveEnd - roundedElement.ChainagePVI) * slopeRight / 1000.0;// deltaH on right tangent
            roundedElement.ElevationCurveEnd = roundedElement.ElevationPVI + deltaH;

            double alphaHelper = Math.PI / 2 - alphaLeft;
            double alphaCenter;

            // The centre lies |R| away on the normal to the incoming tangent at the curve start. A
            // negative radius gives alphaCenter = π - alphaLeft and puts the centre below the
            // tangent; a positive radius gives -alphaLeft and puts it above.
            if (roundedElement.Radius < 0.0)
            {
                alphaCenter = alphaHelper + Math.PI / 2.0;

            }
            else
            {
                alphaCenter = alphaHelper - Math.PI / 2.0;
            }

            roundedElement.ChainageCircleCenter = roundedElement.ChainageCurveStart + Math.Sin(alphaCenter)*Math.Abs(roundedElement.Radius);
            roundedElement.ElevationCircleCenter = roundedElement.ElevationCurveStart + Math.Cos(alphaCenter)*Math.Abs(roundedElement.Radius);
        }

        /// <summary>
        /// Returns the height on the rounding that covers the chainage. When no rounding covers it,
        /// including plain tangent stretches, the result is NaN.
        /// </summary>
        public double GetElevationForCircleVerticalCurveAndVerticalProjection(double chainage)
        {
            if (_vertAlignElelmList == null || _vertAlignElelmList.Count <= 2)
            {
                return double.NaN;
            }

            // The first element whose curve span contains the chainage decides the result.
            foreach (var roundedElement in _vertAlignElelmList)
            {
                if (!roundedElement.Contains(chainage))
                {
                    continue;
                }

                // Within 1 mm of either end, the stored end heights are returned directly instead
                // of solving the circle.
                if ((chainage - roundedElement.ChainageCurveStart) < 0.001)
                {
                    //Anfang der vertikalen Rundungskurve
                    return roundedElement.ElevationCurveStart;
                }

                if ((roundedElement.ChainageCurveEnd - chainage) < 0.001)
                {
                    //Ende der vertikalen Rundungskurve
                    return roundedElement.ElevationCurveEnd;
                }

                // Solves (z - zc)² + (x - xc)² = R² for z in the form z² + q·z + r = 0. A negative
                // discriminant means the chainage lies more than |R| from the centre horizontally.
                double p = chainage - roundedElement.ChainageCircleCenter;
                double q = -2 * roundedElement.ElevationCircleCenter;
                double r = (roundedElement.ElevationCircleCenter * roundedElement.ElevationCircleCenter) +
                           (p * p) - (roundedElement.Radius * roundedElement.Radius);

                double discriminante = q * q - 4 * r;
                if (discriminante < 0.0)
                {
                    return double.NaN;
                }

                double wurzelVonD = Math.Sqrt(discriminante);
                double z1 = (-q + wurzelVonD) / 2;
                double z2 = (-q - wurzelVonD) / 2;
                double min = z1;
                double max = z2;
                if (z2 < z1)
                {
                    min = z2;
                    max = z1;
                }

                // With a positive radius the centre lies above the arc, so the lower root is the
                // curve height; with a negative radius the upper root is used. Elements built as
                // parabolas have a NaN centre, so between their ends the result is NaN.
                return roundedElement.Radius > 0.0 ? min : max;
            }

            return double.NaN;
        }
    }
}
