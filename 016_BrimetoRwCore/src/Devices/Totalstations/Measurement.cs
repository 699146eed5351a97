/*
 * An immutable polar measurement that converts both ways to SphericalPoint.
 */
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Totalstations
{
  public class Measurement
  {
    public Measurement(double distance, Angle hz, Angle v)
    {
      this.Distance = distance;
      this.Hz = hz;
      this.V = v;
    }

    public double Distance { get; }

    public Angle Hz { get; }

    public Angle V { get; }

    public static implicit operator SphericalPoint(Measurement m)
    {
      // A null measurement becomes the default SphericalPoint instead of throwing.
      return m == null ? default (SphericalPoint) : new SphericalPoint(m.Distance, m.Hz, m.V);
    }

    public static implicit operator Measurement(SphericalPoint sp)
    {
      return new Measurement(sp.Distance, sp.Hz, sp.V);
    }
  }
}
