/*
 * Signals a measured gauge outside the tolerance of a reference gauge. It derives from
 * ArgumentOutOfRangeException with the parameter name measuredGauge, so callers can handle it as
 * an argument error, and its Message also carries that parameter name. The invariant-culture text
 * shows both gauges in metres and the tolerance converted to millimetres, so a tolerance of 0.003
 * reads as 3.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.Exceptions
{
  /// <summary>
  ///   Thrown if the gauge of a slice does not match with the reference gauge of
  ///   the parent section or site.
  /// </summary>
  [Serializable]
  public sealed class GaugeMismatchException : ArgumentOutOfRangeException
  {
    public GaugeMismatchException(double measuredGauge, double referenceGauge, double gaugeTolerance)
            : base(nameof(measuredGauge), CreateMessage(measuredGauge, referenceGauge, gaugeTolerance))
    {
      MeasuredGauge       = measuredGauge;
      ReferenceGauge      = referenceGauge;
      GaugeTolerance      = gaugeTolerance;
    }

    public double MeasuredGauge { get; private set; }

    public double ReferenceGauge { get; private set; }

    public double GaugeTolerance { get; private set; }

    private static string CreateMessage(double measuredGauge, double referenceGauge, double gaugeTolerance)
    {
      return string.Format(CultureInfo.InvariantCulture,
          "The actual gauge {0} [m] does not match the given reference gauge {1} [m] (differ by more than {2} [mm])",
          measuredGauge, referenceGauge, gaugeTolerance * 1000.0);
    }
  }
}
