/*
 * Models a survey prism that can be mounted on a pickup point. It maps points between its local
 * frame and the origin world space through that point's transforms. The PickUpPoint setter keeps
 * the link in both directions, and an unmounted prism uses the identity.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Prisms
{
  public class Prism : IPickUpee, IDevice
  {
    public string Name { get; set; }
    public PrismType Type { get; set; }
    public int TargetId { get; set; }
    public double PrismConstant { get; set; }


    PickUpPoint _pup;

    public PickUpPoint PickUpPoint
    {
      get { return _pup; }
      set
      {
        if (_pup != value)
        {
          // _pup is set to null before the old point's back reference is cleared, so any call back
          // into this setter during detaching sees the prism already unlinked.
          var pup = _pup;
          _pup = null;

          if (pup != null)
            pup.PickUpee = null;

          _pup = value;

          if (_pup != null)
            _pup.PickUpee = this;
        }
      }
    }


    // set of methods to calculate target position to "origin world space",
    // global <=> world CS space parallel that moves with local CS of referencing entity
    // = "transfering from local to global/world space"
    public Point3D CalculateToOrigin(Point3D point)
    {
      return CreateTransformationMatrixToOrigin() * point;
    }

    public Point3D CalculateFromOrigin(Point3D point)
    {
      return CreateTransformationMatrixFromOrigin() * point;
    }

    public AffineTransform3D CreateTransformationMatrixToOrigin()
    {
      if (this.PickUpPoint == null)
        return AffineTransform3D.Identity;

      return this.PickUpPoint.CreateTransformationMatrixToOrigin();
    }

    public AffineTransform3D CreateTransformationMatrixFromOrigin()
    {
      if (this.PickUpPoint == null)
        return AffineTransform3D.Identity;

      return this.PickUpPoint.CreateTransformationMatrixFromOrigin();
    }
  }
}
