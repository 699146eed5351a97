/*
 * Reports an ambiguous station equation. Both stations are kept as properties, but the
 * invariant-culture message shows only stationTo, with one to three decimals: 12.5 reads 12.5m and
 * 12.3456 reads 12.346m.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.Exceptions
{
  public sealed class AmbiguousStationEquationException : Exception
  {
    public AmbiguousStationEquationException(double stationFrom, double stationTo)
      : base(string.Format(NumberFormatInfo.InvariantInfo,
                           "Invalid station equation at {0:0.0##}m. Ambiguous station equations are not supported.",
                           stationTo))
    {
      StationFrom = stationFrom;
      StationTo = stationTo;
    }

    public double StationFrom { get; private set; }

    public double StationTo { get; private set; }
  }
}
