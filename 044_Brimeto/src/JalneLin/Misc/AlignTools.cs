/*
 * Classifies ASTCalc alignment element kinds. A plain curve or any of eight transition forms
 * counts as curved, and the curve test reuses the transition test.
 */
using ASTCalc;
using SurvComCE.CAlignmStruct;

namespace JalneLin.Misc
{
    public static class AlignTools
    {
        /// <summary>
        /// True for Curve and for every type that ElemTypeIsTransitionCurve accepts; false for all
        /// others.
        /// </summary>
        public static bool ElemTypeIsCurve(AlignmentElement type)
        {
            bool curveFlag = ElemTypeIsTransitionCurve(type);
            if (type == AlignmentElement.Curve)
            {
                curveFlag = true;
            }

            return curveFlag;
        }

        public static bool ElemTypeIsTransitionCurve(AlignmentElement type)
        {
            // Every value not listed falls through to false.
            switch (type)
            {
                case AlignmentElement.CubicTransition:
                case AlignmentElement.HelmertTransition:
                case AlignmentElement.BlochTransition:
                case AlignmentElement.CubicParabola:
                case AlignmentElement.SinusoidalTransition:
                case AlignmentElement.EulerianClothoid:
                case AlignmentElement.ParabolicTransition:
                case AlignmentElement.BloskeTransition:
                    return true;
            }

            return false;
        }       
    }
}
