/*
 * A shape made of a bare list of vertices. It can be built empty, copied from another vertex list,
 * or converted from a polyline, line or arc, with lines and arcs going through a temporary
 * SiGeoPolyline. Every transform forwards to the underlying SiVertexList in place and returns
 * this. Explode turns each vertex into a separate point shape that carries this object's color,
 * layer, width and Z.
 */
using System;
using System.Linq;

namespace ZalvaVia
{
    [Serializable]
    public class SiGeoVertexList : SiGeoObject
    {
        SiVertexList vertexList = new SiVertexList();

        public SiGeoVertexList() : base(SiGeoObject.ObjType.VERTEXLIST)
        {
        }

        /// <summary>
        /// Clones the vertices and copies only Layer and Color among the base properties;
        /// ColorAcad, PixelWidth and Z keep their defaults.
        /// </summary>
        public SiGeoVertexList(SiGeoVertexList vl) : base(SiGeoObject.ObjType.VERTEXLIST)
        {
            vertexList = vl.vertexList.Clone();
            Layer = vl.Layer;
            Color = vl.Color;
        }

        /// <summary>
        /// Any other shape type leaves the vertex list empty. No base properties are taken from obj
        /// in either case.
        /// </summary>
        public SiGeoVertexList(SiGeoObject obj) : base(SiGeoObject.ObjType.VERTEXLIST)
        {
            if (obj.GeoType == SiGeoObject.ObjType.POLYLINE)
            {
                vertexList = ((SiGeoPolyline)obj).VertexList.Clone();
            }
            else if (obj.GeoType == SiGeoObject.ObjType.LINE || obj.GeoType == SiGeoObject.ObjType.ARC)
            {
                SiGeoPolyline poly = new SiGeoPolyline(obj);
                vertexList = poly.VertexList.Clone();
            }
        }

        public SiVertexList VertexList { set { vertexList = value; } get { return vertexList; } }

        /// <summary>
        /// The index wraps modulo the count: with 4 vertices, Point(5) gives vertex 1 and Point(4)
        /// gives vertex 0. With no vertices the modulo divides by zero and throws
        /// DivideByZeroException. A negative index stays negative, for example -1 % 4 is -1, and
        /// goes to the indexer as such.
        /// </summary>
        public SiPoint Point(int i)
        {
            return vertexList[i % (NumVerts)].Point;
        }

        public SiGeoVertexList Add(SiPoint p)
        {
            vertexList.Add(new SiVertex(p));
            return this;
        }

        public int NumVerts
        {
            get { return vertexList.Count; }
        }

        public override SiGeoObject Move(double dx, double dy)
        {
            vertexList.Move(dx, dy);
            return this;
        }

        public override SiGeoObject Move(SiPoint from, SiPoint to)
        {
            vertexList.Move(to.X - from.X, to.Y - from.Y);
            return this;
        }

        public override SiGeoObject Polar(double rad, double dist)
        {
            vertexList.Polar(rad,dist);
            return this;
        }

        public override SiGeoObject Rotate(SiPoint p, double rad)
        {
            vertexList.Rotate(p,rad);
            return this;
        }

        public override SiGeoObject Scale(SiPoint p, double factor)
        {
            vertexList.Scale(p,factor);
            return this;
        }

        public override SiGeoObject Mirror(SiPoint p, double rad)
        {
            vertexList.Mirror(p, rad);
            return this;
        }

        /// <summary>
        /// The axis through p1 and p2 becomes p1 plus the angle from p1 to p2.
        /// </summary>
        public override SiGeoObject Mirror(SiPoint p1, SiPoint p2)
        {
            vertexList.Mirror(p1, p1.AngleTo(p2));
            return this;
        }

        public override SiGeoObject Clone()
        {
            return new SiGeoVertexList(this);
        }

        /// <summary>
        /// One template point carries the shared properties. For each vertex it gets that vertex's
        /// X and Y, and pt.Clone() is added, so the template itself never enters the result.
        /// </summary>
        public override SiGeoObjectList Explode()
        {
            SiGeoObjectList lst = new SiGeoObjectList();
            SiGeoPoint pt = new SiGeoPoint();
            pt.Color = Color;
            pt.ColorAcad = ColorAcad;
            pt.Layer = Layer;
            pt.PixelWidth = PixelWidth;
            pt.Z = Z;
            foreach (SiVertex v in vertexList)
            {
                pt.X = v.X;
                pt.Y = v.Y;
                lst.Add(pt.Clone());
            }
            return lst;
        }

        /// <summary>
        /// Calls the base Clear for this GeoType, then empties the vertices, and returns this for
        /// chaining.
        /// </summary>
        public SiGeoVertexList Clear()
        {
            base.Clear(GeoType);
            vertexList.Clear();
            return this;
        }
    }
}
