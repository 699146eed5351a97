/*
 * Holds vertices and changes each one in place, returning the same list so calls chain; the copy
 * constructor and Clone build new lists of copied vertices. Transforms act on points only, except
 * Mirror, which goes through SiVertex.Mirror and so also flips each bulge.
 */
using System;
using System.Collections.Generic;

namespace ZalvaVia
{
  /// <summary>
  /// List of vertices.
  /// </summary>
  [Serializable]
  public class SiVertexList : List<SiVertex>
  {
    /// Default constructor.
    public SiVertexList() : base() {
    }

    /// Copy constructor.
    public SiVertexList(SiVertexList li) : base() {
      // Each vertex is copied, so moving the new list leaves the source list's vertices where they
      // were, though attached data is still shared.
      for(int i=0; i<li.Count; ++i) Add(new SiVertex(li[i]));
    }

    /// Swap
    public void Swap(int i, int j) {
      // Indexes outside 0 to Count-1 throw from the list indexer; i equal to j leaves the list
      // unchanged.
      SiVertex tmp=this[i];
      this[i]=this[j];
      this[j]=tmp;
    }
    
    /// Move in both directions.
    public SiVertexList Move(double dx,double dy) {
      foreach(SiVertex v in this) v.Move(dx,dy);
      return this;
    }

    /// Move in this direction.
    public SiVertexList Move(SiPoint from, SiPoint to) {
      return Move(to.X-from.X,to.Y-from.Y);
    }

    /// Move an amount in this direction.
    public SiVertexList Polar(double rad, double dist) {
      return Move(dist*Math.Cos(rad),dist*Math.Sin(rad));
    }

    /// Rotate around p by rad radians.
    public SiVertexList Rotate(SiPoint p, double rad) {
      foreach(SiVertex v in this) v.Rotate(p,rad);
      return this;
    }

    /// Scale.
    public SiVertexList Scale(SiPoint p, double factor) {
      foreach(SiVertex v in this) v.Scale(p,factor);
      return this;
    }

    /// Scale.
    public SiVertexList Scale(SiPoint p, double xfact, double yfact) {
      foreach(SiVertex v in this) v.Scale(p,xfact,yfact);
      return this;
    }

    /// <summary>
    /// Mirroring
    /// </summary>
    /// <param name="p">Reference point</param>
    /// <param name="rad">Angle</param>
    /// <returns>This vertex list</returns>
    public SiVertexList Mirror(SiPoint p, double rad) {
      // v is typed SiVertex, so this calls the bulge-flipping SiVertex.Mirror rather than the base
      // point's Mirror.
      foreach(SiVertex v in this) v.Mirror(p,rad);
      return this;
    }

    /// Mirror on line from p1 to p2.
    public SiVertexList Mirror(SiPoint p1, SiPoint p2) {
      return Mirror(p1,p1.AngleTo(p2));
    }

    /// Copy.
    public SiVertexList Clone() {
      SiVertexList li=new SiVertexList();
      for(int i=0; i<Count; ++i) li.Add(new SiVertex(this[i]));
      return li;
    }
  }
}
