/*
 * Shifts points between the coordinate system of this measurement rail and its origin by a pure
 * translation of Dq along x and Dh along z, with no rotation and nothing along y.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices
{
  /// <summary>
  /// Class that describes the geometrical properties of a GEDOCE 20m measurement rail
  /// </summary>
  public class GEDOCE20ThirdRail
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="GEDOCE20ThirdRail"/> class.
    /// </summary>
    public GEDOCE20ThirdRail()
    {
      // Both offsets start as NaN, so x and z of every transformed point are NaN until the offsets
      // are set.
      Dq = double.NaN;
      Dh = double.NaN;
    }

    /// <summary>
    /// Gets or sets the quer offset Dq (schiffung in Rail head system).
    /// </summary>
    /// <value>
    /// The quer offset Dq.
    /// </value>
    public double Dq { get; set; }

    /// <summary>
    /// the horizontal intersection offset Dh [m] (Schneidüberstand)
    /// </summary>
    public double Dh { get; set; }

    /// <summary>
    /// Berechnung des Messergebnisses bezogen auf den Ursprung der Dreiecksschiene (Normale Anwendung)
    /// </summary>
    public Point3D CalculateToOrigin(Point3D point)
    {
      return CreateTransformationMatrixToOrigin() * point;
    }

    /// <summary>
    /// Berechnung des Messergebnisses bezogen auf die Dreiecksschiene
    /// </summary>
    /// <param name="point"></param>
    /// <returns></returns>
    public Point3D CalculateFromOrigin(Point3D point)
    {
      return CreateTransformationMatrixFromOrigin() * point;
    }

    public AffineTransform3D CreateTransformationMatrixToOrigin()
    {
     // With Dq 0.1 and Dh 0.05, the point (1, 2, 3) maps to (1.1, 2, 3.05). The matching
     // from-origin transform subtracts the same offsets and undoes this.
     return new AffineTransform3D(Matrix3D.Identity, new Vector3D(Dq, 0.0, Dh));
    }

    public AffineTransform3D CreateTransformationMatrixFromOrigin()
    {
      return new AffineTransform3D(Matrix3D.Identity, new Vector3D(-Dq, 0.0, -Dh));
    }
  }
}
