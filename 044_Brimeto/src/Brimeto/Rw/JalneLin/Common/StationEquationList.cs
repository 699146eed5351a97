/*
 * Stores station equations, each a jump from the chainage before to the chainage after, in a list
 * that can be ordered by the chainage before the jump. The caller passes the preceding delta into
 * each new element, so building them in chainage order gives a running delta and the matching
 * internal chainage.
 */
using System.Collections.Generic;

namespace Brimeto.Rw.JalneLin.Common
{
    /// <summary>
    /// Element to store station equations.
    /// </summary>
    class StationEquationElem
    {
        /// <summary>
        /// Start chainage of station equation.
        /// </summary>
        public double StartChainage = double.NaN;

        /// <summary>
        /// End chainage of station equation.
        /// </summary>
        public double EndChainage = double.NaN;

        /// <summary>
        /// Internal chainage of station equation.
        /// </summary>
        public double InternalChainage = double.NaN;

        /// <summary>
        /// Station equation delta.
        /// </summary>
        public double Delta = double.NaN;

        /// <summary>
        /// New StationEquationElement.
        /// </summary>
        public StationEquationElem()
        {
        }

        /// <summary>
        /// New StationEquationElement.
        /// </summary>
        /// <param name="startChainage">Chainage before station equation.</param>
        /// <param name="endChainage">Chainage after station equation.</param>
        /// <param name="currDelta">Preceding internal equation delta.</param>
        public StationEquationElem(double startChainage, double endChainage, double currDelta)
        {
            StartChainage = startChainage;
            EndChainage = endChainage;

            // Rounded to six decimals. For example, 1000 to 1050 with currDelta 0 gives Delta 50
            // and InternalChainage 1000, and then 2000 to 1980 with currDelta 50 gives Delta 30
            // and InternalChainage 1950.
            Delta = System.Math.Round(endChainage - startChainage + currDelta, 6);
            InternalChainage = System.Math.Round(endChainage - Delta, 6);
        }
    }

    /// <summary>
    /// List of station equations.
    /// </summary>
    class StationEquationList : List<StationEquationElem>
    {
        /// <summary>
        /// Sort the items by it's start chainage.
        /// </summary>
        public void sort()
        {

            // List.Sort is unstable, so equations with equal start chainage may swap places; NaN
            // starts left by the default constructor sort before all others.
            this.Sort(delegate(StationEquationElem e1, StationEquationElem e2)
            {
                return e1.StartChainage.CompareTo(e2.StartChainage);
            }
            );
        }
    }
}
