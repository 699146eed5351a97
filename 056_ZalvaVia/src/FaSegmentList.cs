/*
 * Holds segments and changes every one in place, returning the same list so calls can chain; only
 * Clone builds a new list. MinMaxPoint folds each segment's own corners into one bounding box.
 */
using System;
using System.Collections.Generic;

namespace ZalvaVia
{
  /// <summary>
  /// List of geometric segments.
  /// </summary>
  public class FaSegmentList : List<SiSegment>
  {
    /// Move in both directions.
    public FaSegmentList Move(double dx,double dy) {
      foreach(SiSegment sg in this) sg.Move(dx,dy);
      return this;
    }

    /// Move in this direction.
    public FaSegmentList Move(SiPoint from, SiPoint to) {
      return Move(to.X-from.X,to.Y-from.Y);
    }

    /// Move an amount in this direction.
    public FaSegmentList Polar(double rad, double dist) {
      // Converts a direction and a length into offsets: rad π/2 with dist 10 gives dx about 0 and
      // dy 10.
      return Move(dist*Math.Cos(rad),dist*Math.Sin(rad));
    }

    /// Rotate around p by rad radians.
    public FaSegmentList Rotate(SiPoint p, double rad) {
      foreach(SiSegment s in this) s.Rotate(p,rad);
      return this;
    }

    /// Scale.
    public FaSegmentList Scale(SiPoint p, double factor) {
      foreach(SiSegment sg in this) sg.Scale(p,factor);
      return this;
    }

    /// Mirror.
    public FaSegmentList Mirror(SiPoint p, double rad) {
      foreach(SiSegment sg in this) sg.Mirror(p,rad);
      return this;
    }

    /// Mirror on line from p1 to p2.
    public FaSegmentList Mirror(SiPoint p1, SiPoint p2) {
      return Mirror(p1,p1.AngleTo(p2));
    }

    /// Copy.
    public FaSegmentList Clone() {
      FaSegmentList li = new FaSegmentList();
      // Each entry goes through the SiSegment copy constructor rather than adding the same segment
      // objects.
      for(int i=0; i<Count; ++i) li.Add(new SiSegment(this[i]));
      return li;
    }

    /// Get minimum and maximum coordinate values from the segments.
    public void MinMaxPoint(out SiPoint pmin, out SiPoint pmax) {
      pmin=new SiPoint();
      pmax=new SiPoint();
      // An empty list yields the freshly constructed points.
      if(Count==0) return;

      // Seeding from the first segment keeps the fresh default points out of the box; the loop
      // then revisits that segment, which changes nothing.
      this[0].MinMaxPoint(out pmin,out pmax);
      foreach(SiSegment sg in this) {
        SiPoint pnmin,pnmax;
        sg.MinMaxPoint(out pnmin,out pnmax);
        pmin.X=Math.Min(pmin.X,pnmin.X);
        pmin.Y=Math.Min(pmin.Y,pnmin.Y);
        pmax.X=Math.Max(pmax.X,pnmax.X);
        pmax.Y=Math.Max(pmax.Y,pnmax.Y);;
      }
    }
  }
}
