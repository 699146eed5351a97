/*
 * Places the instrument at a fixed position and scales the horizontal plane between local and
 * world coordinates. Scale is the product of the station and project scales. ConvertFromOrigin
 * scales X and Y and then translates; ConvertToOrigin undoes this in reverse order. Z is never
 * scaled.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Totalstations
{
  public class StationPoint : IPickUper, IDevice
  {
    public StationPoint(Point3D position)
      : this(position, 1.0, 1.0)
    {
    }

    public StationPoint(Point3D position, double projectScale, double stationScale)
    {
      this.Position = position;
      this.ProjectScale = projectScale;
      this.StationScale = stationScale;
      this.PickUpPoint = new PickUpPoint.CommonPickUpPoint(this);
    }

    public double StationScale { get; }

    public double ProjectScale { get; }

    /// <summary>
    /// Both parts default to 1.0 in the single-argument constructor.
    /// </summary>
    public double Scale => this.StationScale * this.ProjectScale;

    public Point3D Position { get; }

    public PickUpPoint.CommonPickUpPoint PickUpPoint { get; }

    public ICollection<PickUpPoint> Connectors
    {
      // A new list is built on every read, so adding to it changes nothing; it always holds the
      // one shared pickup point.
      get => new List<PickUpPoint>()
      {
        this.PickUpPoint
      };
    }

    public AffineTransform3D CreateTransformationMatrixFromOrigin()
    {
      return new AffineTransform3D(new Vector3D(this.Position.X, this.Position.Y, this.Position.Z));
    }

    public AffineTransform3D CreateTransformationMatrixToOrigin()
    {
      return new AffineTransform3D(new Vector3D(-this.Position.X, -this.Position.Y, -this.Position.Z));
    }

    public Point3D ConvertFromOrigin(Point3D point)
    {
      double scale = this.Scale;
      // With position (100, 200, 5) and scale 2, the point (1, 1, 1) becomes (2, 2, 1) and then
      // (102, 202, 6).
      return this.CreateTransformationMatrixFromOrigin() * new Point3D(point.X * scale, point.Y * scale, point.Z);
    }

    public Point3D ConvertToOrigin(Point3D point)
    {
      Point3D point3D = this.CreateTransformationMatrixToOrigin() * point;
      double scale = this.Scale;
      // The inverse: (102, 202, 6) translates back to (2, 2, 1), and dividing X and Y by 2
      // restores (1, 1, 1). A zero scale would divide by zero.
      return new Point3D(point3D.X / scale, point3D.Y / scale, point3D.Z);
    }
  }
}
