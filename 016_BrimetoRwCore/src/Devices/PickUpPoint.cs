/*
 * Links a parent device (the pick-uper) to a child device (the pick-upee) and converts coordinates
 * across that link and along whole chains of links. Each link supplies a transform toward its
 * parent and an inverse one. CreateTransformationMatrixToOrigin follows the chain upward, from
 * this link to the parent's own link and so on, composing the transforms so a point moves step by
 * step to the top device. CreateTransformationMatrixFromOrigin composes the inverses in reverse
 * order. The PickUpee setter keeps the child's back reference to this link in step.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices
{
  /// <summary>
  ///   A pickuppoint is used to connect two pickupables
  /// </summary>
  public abstract class PickUpPoint
  {
    /// <summary>
    /// A link described by offsets Dq, Ds, Dh and slopes Shz, Sv. Its constructor is internal, so
    /// only this assembly creates it.
    /// </summary>
    public class CommonPickUpPoint : PickUpPoint
    {
      internal CommonPickUpPoint(IPickUper pickUper) : base(pickUper)
      {
      }

      /// <summary>
      /// Gets/sets Dq - offset to next device in pickup chain in x direction
      /// </summary>
      public virtual double Dq { get; set; }

      /// <summary>
      /// Gets/sets Ds - offset to next device in pickup chain in y direction
      /// </summary>
      public virtual double Ds { get; set; }

      /// <summary>
      /// Gets/sets Dh - offset to next device in pickup chain in z direction
      /// </summary>
      public virtual double Dh { get; set; }

      /// <summary>
      /// Gets/sets Shz - the horizontal slope of the next device in pickup chain
      /// </summary>
      public virtual double Shz { get; set; }

      /// <summary>
      /// Gets/sets Sv - the vertical slope of the next device in pickup chain
      /// </summary>
      public virtual double Sv { get; set; }

      /// <summary>
      /// Rotates by Shz about the y axis first, then by Sv about the z axis, then adds the offset
      /// (Dq, Ds, Dh).
      /// </summary>
      public override AffineTransform3D CreateTransformationMatrixToPickUpPoint()
      {
        Matrix3D mtz = Matrix3D.Rotate(Vector3D.ZAxis, Sv);
        Matrix3D mty = Matrix3D.Rotate(Vector3D.YAxis, Shz);

        return new AffineTransform3D(mtz * mty, 
                                     new Vector3D(Dq, Ds, Dh));
      }

      /// <summary>
      /// Builds the exact inverse of the transform above. Rotating about a negated axis undoes the
      /// matching rotation, and the two rotations are applied in reverse order, z first and then y.
      /// The offset is subtracted before rotating, which is why the translation is the inverse
      /// rotation times the negated offset.
      /// </summary>
      public override AffineTransform3D CreateTransformationMatrixFromPickUpPoint()
      {
        Matrix3D mty = Matrix3D.Rotate(-Vector3D.YAxis, Shz);
        Matrix3D mtz = Matrix3D.Rotate(-Vector3D.ZAxis, Sv);

        Matrix3D matZY = mty*mtz;

        return new AffineTransform3D(matZY, 
                                     matZY*new Vector3D(-Dq, -Ds, -Dh));
      }
    }

    /// <summary>
    /// Backing field for PickUpee, written only by its setter.
    /// </summary>
    private IPickUpee _pickUpee;

    /// <summary>
    /// Creates the left isometry matrix to calculate to the next pickuppoint.
    /// </summary>
    /// <returns></returns>
    public abstract AffineTransform3D CreateTransformationMatrixToPickUpPoint();
 
    /// <summary>
    /// Creates the left isometry matrix to calculate to the previous pickuppoint.
    /// </summary>
    /// <returns></returns>
    public abstract AffineTransform3D CreateTransformationMatrixFromPickUpPoint();
     
    /// <summary>
    ///   Initializes a new instance of the <see cref="PickUpPoint" /> class.
    /// </summary>
    /// <param name="pickUper">
    ///   The pickupable parent object.
    /// </param>
    protected PickUpPoint(IPickUper pickUper)
    {
      PickUper = pickUper;
    }

    /// <summary>
    ///   Gets the pickupable parent object.
    /// </summary>
    /// <value>
    ///   The pickupable parent object.
    /// </value>
    public IPickUper PickUper { get; private set; }

    /// <summary>
    ///   Gets or sets the pickupable child object.
    /// </summary>
    /// <value>
    ///   The pickupable child object.
    /// </value>
    public IPickUpee PickUpee
    {
      get { return _pickUpee; }

      set
      {
        // Assigning the current child again does nothing, which also stops a callback from the
        // child's setter from looping back here.
        if (!ReferenceEquals(_pickUpee, value))
        {
          // Avoid recursion!

          IPickUpee oldChild = _pickUpee;
          // The field is cleared before the old child is told to drop its link, so if that child's
          // setter reads or resets this property it sees no child. Then the new child is stored
          // and given this link as its pick-up point.
          _pickUpee = null;

          if (oldChild != null)
          {
            oldChild.PickUpPoint = null;
          }

          _pickUpee = value;

          if (_pickUpee != null)
          {
            _pickUpee.PickUpPoint = this;            
          }
        }
      }
    }

    /// <summary>
    ///   Transforms the specified point with the transformation of this pickUp-point.
    /// </summary>
    /// <param name="point">
    ///   The point.
    /// </param>
    /// <returns>
    ///   Returns the transformed pickUp-point.
    /// </returns>
    public Point3D CalculateToPickUpPoint(Point3D point)
    {
      return CreateTransformationMatrixToPickUpPoint() * point;
    }

    /// <summary>
    ///   Transforms the specified point with the inverse transformation of this pickUp-point.
    /// </summary>
    /// <param name="point">
    ///   The pickup-point.
    /// </param>
    /// <returns>
    ///   Returns the transformed point.
    /// </returns>
    public Point3D CalculateFromPickUpPoint(Point3D point)
    {
      return CreateTransformationMatrixFromPickUpPoint() * point;
    }

    /// <summary>
    ///   Transforms the specified pickUp-point with all devices till the origin
    ///   is reached.
    /// </summary>
    /// <param name="point">
    ///   The point.
    /// </param>
    /// <returns>
    ///   Returns the transformed pickUp-point.
    /// </returns>
    public Point3D CalculateToOrigin(Point3D point)
    {
      return CreateTransformationMatrixToOrigin() * point;
    }

    /// <summary>
    ///   Transforms the specified origin-point with all devices till this pickUp-point
    ///   is reached.
    /// </summary>
    /// <param name="point">
    ///   The pickup-point.
    /// </param>
    /// <returns>
    ///   Returns the transformed point.
    /// </returns>
    public Point3D CalculateFromOrigin(Point3D point)
    {
      return CreateTransformationMatrixFromOrigin() * point;
    }

    /// <summary>
    ///   Returns the full transformation matrix which transforms to the last
    ///   device in this connection list.
    /// </summary>
    /// <returns>
    ///   Returns the full transformation matrix.
    /// </returns>
    public AffineTransform3D CreateTransformationMatrixToOrigin()
    {
      // Starts from the identity transform, so a lone link returns just its own transform.
      PickUpPoint pickUpPoint = this;
      AffineTransform3D result = new AffineTransform3D(Matrix3D.Identity, new Vector3D(0.0, 0.0, 0.0));

      while (pickUpPoint != null)
      {
        // Each new transform is multiplied on the left, so it is applied after those already
        // collected. For this link's T1 and the parent's T2, the result is T2·T1, moving a point
        // first across this link and then across the next one.
        result = pickUpPoint.CreateTransformationMatrixToPickUpPoint()*result;

        // The walk climbs only while the parent is itself a pick-upee with a link. A parent that
        // is not, or that has no link, is the origin and ends the loop.
        IPickUpee pickUper = pickUpPoint.PickUper as IPickUpee;
        pickUpPoint = (pickUper != null)
                        ? pickUper.PickUpPoint
                        : null;
      }

      return result;
    }

    /// <summary>
    ///   Returns the full transformation matrix which transforms from the 
    ///   last device in this connection list to this pickUp-point.
    /// </summary>
    /// <returns>
    ///   Returns the full transformation matrix.
    /// </returns>
    public AffineTransform3D CreateTransformationMatrixFromOrigin()
    {
      PickUpPoint pickUpPoint = this;
      AffineTransform3D result = new AffineTransform3D(Matrix3D.Identity, new Vector3D(0.0, 0.0, 0.0));

      while (pickUpPoint !=null)
      {
        // Multiplying on the right reverses the order. With inverses F1 and F2 the result is
        // F1·F2, so a point from the origin first crosses the parent's link and then this one.
        // This undoes CreateTransformationMatrixToOrigin when each inverse matches its forward
        // transform.
        result *= pickUpPoint.CreateTransformationMatrixFromPickUpPoint();

        IPickUpee pickUper = pickUpPoint.PickUper as IPickUpee;
        pickUpPoint = (pickUper != null) 
                        ? pickUper.PickUpPoint 
                        : null;
      }

      return result;
    }
  }
}
