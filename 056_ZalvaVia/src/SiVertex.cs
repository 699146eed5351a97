/*
 * Extends a point with a bulge value and an arbitrary attached object; the coordinates live in the
 * base point, and mirroring also flips the bulge sign.
 */
using System;
using System.Drawing;

namespace ZalvaVia
{
  /// <summary>
  /// A 2D point with a bulge.
  /// </summary>
  [Serializable]
  public class SiVertex : SiPoint
  {
    private double bulge;
    private Object data;

    /// Construct a point at 0,0.
    public SiVertex() {
      bulge=0;
    }

    /// Copy constructor.
    public SiVertex(SiVertex v) : base(v.Point) {
      // Only the reference in data is copied, so the copy and the source share one attached
      // object.
      bulge=v.bulge;
      data=v.data;
    }
    
    /// Construct a point with a bulge.
    public SiVertex(SiPoint pin,double b) : base(pin) {
      bulge=b;
    }

    /// Construct a point.
    public SiVertex(SiPoint pin) : base(pin) {
      bulge=0;
    }

    /// The point.
    public SiPoint Point {
      // Returns a new point, so changing the result leaves this vertex unmoved; assign the
      // property to move it.
      get { return new SiPoint(X,Y); }
      set { X=value.X; Y=value.Y; }
    }

    /// The bulge.
    public double Bulge {
      get { return bulge; }
      set { bulge=value; }
    }

    /// Attached data.
    public Object Data {
      get { return data; }
      set { data=value; }
    }

    /// Mirror point.
    public SiVertex Mirror(SiPoint p, double rad) {
      base.Mirror(p,rad);
      // Reflection reverses the turning direction, so the bulge sign is flipped to keep the arc
      // bending towards the mirrored side.
      bulge=-bulge;
      return this;
    }

    /// Mirror point in line from p1 to p2.
    public SiVertex Mirror(SiPoint p1, SiPoint p2) {
      return Mirror(p1,p1.AngleTo(p2));
    }

    /// <summary>
    /// Copy.
    /// </summary>
    /// <returns>Clone vertex</returns>
    public SiVertex Clone() {
      return new SiVertex(this);
    }

    /// <summary>
    /// Clear.
    /// </summary>
    /// <returns>This, cleared</returns>
    public SiVertex Clear() {
      base.Clear();
      bulge=0;
      data=null;
      return this;
    }
  }
}
