/*
 * Holds the two constants of a linear atmospheric distance correction, with NaN meaning unset.
 */
using System;

namespace Brimeto.Rw.Core.Devices.Totalstations
{
  public class PPMCorrectionConstants
  {
    public double J { get; }

    public double N { get; }

    public PPMCorrectionConstants()
      : this(double.NaN, double.NaN)
    {
    }

    public PPMCorrectionConstants(double J, double N)
    {
      this.J = J;
      this.N = N;
    }

    /// <summary>
    /// The parameterless constructor yields NaN for both constants, so this is true until real
    /// constants are given.
    /// </summary>
    public bool IsUndefined => double.IsNaN(this.J) || double.IsNaN(this.N);

    public double CalculatePPM(double temperature, double pressure)
    {
      if (double.IsNaN(this.J))
        throw new ArgumentNullException(nameof (J));
      if (double.IsNaN(this.N))
        throw new ArgumentNullException(nameof (N));
      if (double.IsNaN(pressure))
        throw new ArgumentNullException(nameof (pressure));
      if (double.IsNaN(temperature))
        throw new ArgumentNullException(nameof (temperature));
      // Any NaN input raises ArgumentNullException naming that input. Adding 273.15 turns °C into
      // kelvin, and the result is a fraction, not parts per million: J = 280, N = 80, T = 20, p =
      // 1013.25 gives (280 - 276.52) / 1e6 ≈ 3.48e-6, and CalculateScale returns 1.00000348.
      return (this.J - this.N * pressure / (273.15 + temperature)) / 1000000.0;
    }

    public double CalculateScale(double temperature, double pressure)
    {
      return this.CalculatePPM(temperature, pressure) + 1.0;
    }
  }
}
