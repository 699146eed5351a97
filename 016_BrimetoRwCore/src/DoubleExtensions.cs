/*
 * Rounds a double to a multiple of a step: it divides by the step, applies Math.Round, Ceiling or
 * Floor, and multiplies back. Steps must be finite and greater than ModuloMinimum; NaN fails the
 * comparison and also throws. The results carry floating-point error.
 */
using System;

namespace Brimeto.Rw.Core
{
	public static class DoubleExtensions
	{
	    private const double ModuloMinimum = 0.00001;

		public static double RoundToNearest(this double value, double modulo)
		{
		    if (modulo > ModuloMinimum && !double.IsInfinity(modulo))
		    {
		        // Math.Round rounds half to even by default, so 7.5 with step 5 gives 1.5, which
		        // rounds to 2, giving 10.
		        return Math.Round(value/modulo)*modulo;
		    }
		    else
		    {
		        throw new ArgumentOutOfRangeException("modulo", "modulo parameter " + modulo + " is out of range");
		    }
		}

	    public static double CeilingToNearest(this double value, double modulo)
		{
            if (modulo > ModuloMinimum && !double.IsInfinity(modulo))
            {
                // Ceiling moves toward positive infinity, so -7 with step 5 gives -1.4, then -1,
                // giving -5.
                return Math.Ceiling(value / modulo)*modulo;
            }
            else
            {
                throw new ArgumentOutOfRangeException("modulo", "modulo parameter " + modulo + " is out of range");
            }
		}

		public static double FloorToNearest(this double value, double modulo)
		{
            if (modulo > ModuloMinimum && !double.IsInfinity(modulo))
            {
                return Math.Floor(value / modulo) * modulo;
            }
            else
            {
                throw new ArgumentOutOfRangeException("modulo", "modulo parameter " + modulo + " is out of range");
            }
		}
	}
}
