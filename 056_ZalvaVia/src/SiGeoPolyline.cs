/*
 * Stores a drawing polyline as an ordered vertex list, where each vertex carries a point and the
 * bulge of the segment that leaves it. Segments are built on demand by Segment(i), which wraps
 * indices modulo the vertex count, and the closing segment from the last vertex back to the first
 * is counted only when isclosed is set. Transformations pass through to the vertex list, while
 * measuring methods walk the segments and add up their lengths. The containment tests build on
 * each other: PointInside sums winding angles, SegmentInside combines endpoint results with
 * intersection counts, and PolylineInside and ObjectInside combine those. Splitting, extraction
 * and smoothing all locate positions through PointAtDistance and GetSegmentAtPoint.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SiReferences;

namespace ZalvaVia
{
    /// <summary>
    /// Class SiGeoPolyline.
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Pending>")]
	[Serializable]
	public class SiGeoPolyline : SiGeoObject
	{
		/// <summary>
		/// When true, the segment from the last vertex back to vertex 0 is part of the outline, so
		/// loops run NumVerts segments instead of NumVerts-1.
		/// </summary>
		bool isclosed = false;
		/// <summary>
		/// Constant width, written as DXF group 43 only when nonzero and scaled together with the
		/// geometry.
		/// </summary>
		double penwidth = 0;
		SiVertexList vertexList = new SiVertexList();
		bool filled = false;

		public SiGeoPolyline() : base(ObjType.POLYLINE) { }

		/// <summary>
		/// Base attributes are copied from any object, but vertices are produced only for
		/// polylines, lines, arcs and circles; any other type yields an empty vertex list.
		/// </summary>
		public SiGeoPolyline(SiGeoObject obj) : base(ObjType.POLYLINE, obj.Layer, obj.Color, obj.ColorAcad,  obj.DashStyle, obj.PixelWidth, obj.Id, obj.Z, obj.HighLight)
		{
			// if obj is polyline, copy it
			if(obj.GeoType == ObjType.POLYLINE)
			{
				SiGeoPolyline cobj = (SiGeoPolyline)obj;
				isclosed = cobj.isclosed;
				penwidth = cobj.penwidth;
				// Takes VertexList.Clone() rather than the source's list object, so edits to this
				// polyline do not go through the source's list.
				vertexList = cobj.VertexList.Clone();
				filled = cobj.Filled;
			}

			// for line, add vertex for p1 and p2
			if(obj.GeoType == ObjType.LINE)
			{
				SiGeoLine line = (SiGeoLine)obj;
				vertexList.Add(new SiVertex(line.P1));
				vertexList.Add(new SiVertex(line.P2));
			}

			// for arc, add vertex for p1 and p2
			if(obj.GeoType == ObjType.ARC)
			{
				SiGeoArc arc = (SiGeoArc)obj;
				// The arc's bulge is stored on the start vertex because a vertex's bulge describes
				// the segment leaving it.
				vertexList.Add(new SiVertex(arc.P1,arc.Bulge));
				vertexList.Add(new SiVertex(arc.P2));
			}

			// for circle, add vertices on both sides of the center and close
			if(obj.GeoType == ObjType.CIRCLE)
			{
				SiGeoCircle circle = (SiGeoCircle)obj;
				SiPoint center = new SiPoint(circle.Center);
				// p2 is copied before center is moved, so the second vertex is offset from the
				// original centre.
				SiPoint p2 = new SiPoint(center);
				// A bulge of 1 is a half circle in the DXF convention, so two half arcs from
				// (cx+r,cy) to (cx-r,cy) and back form the full circle once the polyline is
				// closed.
				vertexList.Add(new SiVertex(center.Move(circle.Radius,0),1));
				vertexList.Add(new SiVertex(p2.Move(-circle.Radius,0),1));
				this.isclosed = true;
			}
		}

		public SiGeoPolyline(SiSegment seg) : base(ObjType.POLYLINE)
		{
			vertexList.Add(new SiVertex(seg.P1,seg.Bulge));
			vertexList.Add(new SiVertex(seg.P2));
		}

		public bool IsClosed
		{
			get { return isclosed; }
			set { isclosed = value; }
		}

		public double PenWidth
		{
			get { return penwidth; }
			set { penwidth = value; }
		}

		public SiVertexList VertexList
		{
			get { return vertexList; }
			set { vertexList = value; }
		}

		public bool Filled
		{
			get { return filled; }
			set  { filled = value;  }
		}

		/// <summary>
		/// The index wraps modulo NumVerts, so -1 gives the last vertex and NumVerts gives vertex
		/// 0; an index below -NumVerts stays negative, and an empty list makes the integer modulo
		/// throw DivideByZeroException.
		/// </summary>
		public SiPoint Point(int i)
		{
			return VertexList[(i+NumVerts)%NumVerts].Point;
		}

		public double Bulge(int i)
		{
			return VertexList[(i+NumVerts)%NumVerts].Bulge;
		}

		public SiVertex Vertex(int i)
		{
			return VertexList[(i+NumVerts)%NumVerts];
		}

		public int NumVerts
		{
			get { return VertexList.Count; }
		}

		/// <summary>
		/// For i = NumVerts-1 this gives the closing segment back to vertex 0, so callers include
		/// it only when the polyline is closed.
		/// </summary>
		public SiSegment Segment(int i)
		{
			return new SiSegment(Point(i),Bulge(i),Point((i+1)%NumVerts));
		}

		public SiGeoPolyline Add(double x, double y)
		{
			SiVertex v = new SiVertex(new SiPoint(x,y));
			VertexList.Add(v);
			return this;
		}

		public SiGeoPolyline Add(double x, double y, double b)
		{
			VertexList.Add(new SiVertex(new SiPoint(x,y),b));
			return this;
		}

		public SiGeoPolyline Add(SiPoint p)
		{
			VertexList.Add(new SiVertex(p));
			return this;
		}

		public SiGeoPolyline Add(SiVertex v)
		{
			// Stores a new SiVertex built from v rather than v itself; every Add overload returns
			// this so calls can be chained.
			VertexList.Add(new SiVertex(v));
			return this;
		}

		public SiGeoPolyline Append(SiGeoPolyline pl)
		{
			// Only pl's vertices are taken; pl's IsClosed flag is not consulted.
			VertexList.AddRange(new SiVertexList(pl.VertexList));
			return this;
		}

		public SiGeoPolyline SetVertex(int ix, SiVertex v)
		{
			// An out-of-range index appends instead of throwing; the smoothing helpers rely on
			// this to grow a copy past its original length.
			if(ix<0 || ix>=NumVerts)
				VertexList.Add(new SiVertex(v));
			else
				VertexList[ix] = new SiVertex(v);
			return this;
		}

		public SiGeoPolyline InsertVertex(int ix, SiVertex v)
		{
			if(ix<0 || ix>=NumVerts)
				VertexList.Add(new SiVertex(v));
			else
				VertexList.Insert(ix,new SiVertex(v));
			return this;
		}

		public SiGeoPolyline Reverse()
		{
			if(NumVerts<2)
				return this;
			// After the list is reversed, each bulge sits on the wrong end of its segment, so
			// every vertex takes the negated bulge of its successor.
			VertexList.Reverse();

			// Example for a closed A,B,C with bulges a,b,c: the reversal gives C,B,A with
			// -b,-a,-c, and the shift below turns this into A,C,B with -c,-b,-a, keeping A as the
			// start and each arc's shape.
			double firstbulge = Vertex(0).Bulge;
			for(int i=0;i<NumVerts-1;i++)
				this.Vertex(i).Bulge = -Vertex(i+1).Bulge;
			Vertex(NumVerts-1).Bulge = -firstbulge;
	
			// For a closed outline the shift puts the original start vertex back at index 0, which
			// ExecuteSmoothSub needs so that indices stay aligned after reversing twice.
			if(isclosed)
				this.ShiftRight(1);

			return this;
		}

		public override SiGeoObject Move(double dx, double dy)
		{
			VertexList.Move(dx,dy);
			return this;
		}

		public override SiGeoObject Move(SiPoint from, SiPoint to)
		{
			Move(to.X-from.X,to.Y-from.Y);
			return this;
		}
		
		public override SiGeoObject Polar(double rad, double dist)
		{
			Move(dist*Math.Cos(rad),dist*Math.Sin(rad));
			return this;
		}
		
		public override SiGeoObject Rotate(SiPoint p, double rad)
		{
			VertexList.Rotate(p,rad);
			return this;
		}
		
		public override SiGeoObject Scale(SiPoint p, double factor)
		{
			penwidth *= factor;
			VertexList.Scale(p,factor);
			return this;
		}
		
		public override SiGeoObject Scale(SiPoint p, double xfact, double yfact)
		{
			// A non-uniform scale changes the width by the geometric mean of the factors; for
			// example, xfact = yfact = 2 gives 2.
			penwidth *= Math.Sqrt(Math.Abs(xfact*yfact));
			VertexList.Scale(p,xfact,yfact);
			return this;
		}
		
		public override SiGeoObject Mirror(SiPoint p, double rad)
		{
			VertexList.Mirror(p,rad);
			return this;
		}

		public override SiGeoObject Mirror(SiPoint p1, SiPoint p2)
		{
			// Mirrors about the line through p1 and p2, using its direction angle.
			return Mirror(p1,p1.AngleTo(p2));
		}
		
		public override SiGeoObject Clone()
		{			
			return new SiGeoPolyline(this);
		}

		public SiGeoPolyline Clear()
		{
			Clear(ObjType.POLYLINE);
			VertexList.Clear();
			penwidth = 0;
			isclosed = false;
			filled = false;
			return this;
		}

		public override void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
		{
			// With fewer than two vertices the box stays inverted (min at MaxValue, max at
			// MinValue), which callers can detect.
			pmin = new SiPoint(double.MaxValue,double.MaxValue);
			pmax = new SiPoint(double.MinValue,double.MinValue);
			if(NumVerts<2)
				return;

			int n = NumVerts;
			if(!isclosed)
				n--;
			SiPoint p1, p2;

			// Segment 0 seeds the box; the loop then visits it again, which leaves the result
			// unchanged.
			Segment(0).MinMaxPoint(out pmin,out pmax);

			for(int i=0;i<n;i++)
			{
				Segment(i).MinMaxPoint(out p1,out p2);
				pmin.X = Math.Min(pmin.X, p1.X);
				pmin.Y = Math.Min(pmin.Y, p1.Y);
				pmax.X = Math.Max(pmax.X, p2.X);
				pmax.Y = Math.Max(pmax.Y, p2.Y);
			}
		}

		public override SiGeoObjectList Explode()
		{
			SiGeoObjectList list = new SiGeoObjectList();
			int n = NumVerts;
			if(!isclosed)
				n--;

			// One line and one arc template carry the shared attributes; each segment is added as
			// a Clone of the template because the same template is reassigned on the next
			// iteration.
			SiGeoLine line = new SiGeoLine();
			line.Color = this.Color;
			line.ColorAcad = this.ColorAcad;
			line.Layer = this.Layer;
			line.PixelWidth = this.PixelWidth;
			line.Z = this.Z;

			SiGeoArc arc = new SiGeoArc();
			arc.Color = this.Color;
			arc.ColorAcad = this.ColorAcad;
			arc.Layer = this.Layer;
			arc.PixelWidth = this.PixelWidth;
			arc.Z = this.Z;

			for(int i=0;i<n;i++)
			{
				if(this.Bulge(i) == 0)
				{
					line.P1 = this.Point(i);
					line.P2 = this.Point(i+1);
					list.Add(line.Clone());
				}
				else
				{
					SiSegment seg = this.Segment(i);
					// A segment with a nonzero bulge becomes an arc given by centre, radius and
					// start and end angles derived from its chord and bulge.
					arc.Center = seg.CenterPoint;
					arc.StartAngle = seg.ArcStartAngle;
					arc.EndAngle = seg.ArcEndAngle;
					arc.Radius = seg.Radius;
					list.Add(arc.Clone());
				}
			}
			return list;
		}

		public double Length
		{
			get
			{
				// Example: a unit square has length 4 when closed and 3 when open, since the
				// closing segment is left out.
				double l = 0;
				int n = NumVerts;
				if(!isclosed)
					n--;
				for(int i=0;i<n;i++)
				{
					l += Segment(i).Length;
				}
				return l;
			}
		}

		public SiPoint PointAtDistance(double dist)
		{
			// The exact end is handled here because the loop below uses half-open intervals [d1,
			// d1+w), which never contain the total length.
			if(SiBase.IsEqual(dist,0,SiBase.MPrec))
				return PStart;
			if(SiBase.IsEqual(dist,Length,SiBase.MPrec))
				return PEnd;

			double d1 = 0;
			int n = NumVerts;
			if(!isclosed)
				n--;
			for(int i=0;i<n;i++)
			{
				double w = Segment(i).Length;
				if(dist>=d1 && dist<d1+w)
				{
					return Segment(i).PointAtDistance(dist-d1);
				}
				d1 += w;
			}
			// A distance outside [0, Length] yields a NaN point; ExtractPortion tests for this.
			return new SiPoint(double.NaN,double.NaN);
		}

		public double DistanceAtPoint(SiPoint p)
		{
			SiSegment seg;
			// The nearest segment index n means segments 0..n-1 lie wholly before p, so their
			// lengths plus the offset of p within segment n give the distance along the polyline.
			int n = GetSegmentAtPoint(p,out seg);
			double d = 0;
			for(int i=0;i<n;i++)
			{
				d += Segment(i).Length;
			}
			return d += seg.DistanceAtPoint(p);
		}

		public double DirectionAtDistance(double dist)
		{
			double d1 = 0;
			int n = NumVerts;
			if(!isclosed)
				n--;
			for(int i=0;i<n;i++)
			{
				double w = Segment(i).Length;
				if(dist>=d1 && dist<d1+w)
				{
					return Segment(i).DirectionAtDistance(dist-d1);
				}
				d1 += w;
			}
			// Unlike PointAtDistance there is no end case, so a dist equal to Length also falls
			// outside every interval and gives NaN.
			return double.NaN;
		}		

		public override List<String> DxfStringList(ref long refwert)
		{
			// Appends LWPOLYLINE group codes after the common entity codes: 100 subclass marker,
			// 90 vertex count, 70 flag 1 for closed, 43 constant width, and for each vertex
			// 10/20/30 coordinates followed by 42 bulge.
			List<String> list = base.DxfStringList(ref refwert);

			list.Add("100");
			list.Add("AcDbPolyline");

			list.Add("90");
			list.Add(VertexList.Count.ToString());

			if(IsClosed)
			{
				list.Add("70");
				list.Add("1");
			}

			if(PenWidth != 0)
			{
				list.Add("43");
				list.Add(SiBase.DoubleToString(PenWidth,12));
			}

			foreach(SiVertex v in VertexList)
			{
				list.Add("10");
				list.Add(SiBase.DoubleToString(v.Point.X,12));
				list.Add("20");
				list.Add(SiBase.DoubleToString(v.Point.Y,12));
				list.Add("30");
				list.Add("0");
				// A zero bulge is omitted because DXF treats a missing 42 as a straight segment.
				if(v.Bulge != 0)
				{
					list.Add("42");
					list.Add(SiBase.DoubleToString(v.Bulge,12));
				}
			}

			return list;
		}

		public List<SiSegment> SegmentList()
		{
			List<SiSegment> list = new List<SiSegment>();
			int n = NumVerts;
			if(!isclosed)
				n--;
			for(int i=0;i<n;i++)
			{
				list.Add(Segment(i));
			}
			return list;
		}

		/// <summary>
		/// Tests whether a point lies inside the closed polyline.
		/// </summary>
		/// <returns> 1:inside, -1:outside, 0:on/undef</returns>
		public int PointInside(SiPoint p, double prec)
		{
			// Sums the signed angles that each segment subtends at p; the total is about ±2π when
			// p is enclosed and about 0 when it is not, so only closed outlines can be tested.
			if(!IsClosed)
				return 0;

			SiPoint np = new SiPoint();
			// Points within prec of the outline count as on it and return 0 before any angle work.
			if(NearestPoint(p,ref np) <= prec)
				return 0;

			SiPoint p1 = new SiPoint();
			SiPoint p2 = new SiPoint();
			double sumangle = 0;
			for(int i=0;i<NumVerts;i++)
			{	
				p1 = Point(i);
				p2 = Point(i+1);
				double ang1 = p.AngleTo(p1);
				double ang2 = p.AngleTo(p2);
				double vang; 
				
				// for 0 bulge use line as segment
				if(Math.Abs(Bulge(i))<=prec)
				{
					vang = ang2-ang1;
					while(vang>SiAngle.Rad180)
						vang -= SiAngle.Rad360;
					while(vang< -SiAngle.Rad180)
						vang += SiAngle.Rad360;
					if(Math.Abs(vang-SiAngle.Rad180)<=prec)
						return 0;
					if(Math.Abs(vang- -SiAngle.Rad180)<=prec)
						return 0;	
				}
				else
				{
					// check whether the point lies within the arc's circle
					SiGeoArc arc = new SiGeoArc(p1,Bulge(i),p2);
					// When p lies inside the arc's circle, the arc passes around p on the far
					// side, so the sweep is taken the long way in the bulge's direction (ang2
					// raised above ang1 for positive bulge) and may exceed π.
					if(arc.Center.DistanceTo(p) <= arc.Radius)
					{
						if(Bulge(i) > 0)
						{
							if(ang2 < ang1)
								ang2 += SiAngle.Rad360;
						}
						else
						{
							if(ang1 < ang2)
								ang1 += SiAngle.Rad360;
						}
						vang = ang2 - ang1;
					}
					else
					{
						// Outside the circle the arc subtends the same angle as its chord, so the
						// short normalised difference is used.
						vang = ang2 - ang1;
						while(vang>SiAngle.Rad180)
							vang -= SiAngle.Rad360;
						while(vang< -SiAngle.Rad180)
							vang += SiAngle.Rad360;
					}
				}
				sumangle += vang;
			}

			// Example: for the centre of a square, each edge adds a quarter turn, and the sum 2π
			// is well above the 0.1 threshold, giving inside.
			if(Math.Abs(sumangle) <= 0.1)
				return -1;
			else 
				return 1;
		}

		/// <summary>
		/// Tests how an object lies relative to the closed polyline.
		/// </summary>
		/// <returns> 2:object complete inside; 1:inside touching; 0:intersects/undef; -1:outside touching; -2:object complete outside </returns>
		public int ObjectInside(SiGeoObject obj, double prec)
		{
			if(obj.GeoType == ObjType.POINT)
			{
				// A point cannot partly touch the outline, so inside and outside map straight to
				// the "complete" codes ±2, and the on-outline result 0 passes through.
				int res = PointInside(new SiPoint((SiGeoPoint)obj),prec);
				if(res>0)
					return 2;
				else if(res<0)
					return -2;
				else 
					return res;
			}

			if(obj.GeoType == ObjType.LINE)
			{
				SiGeoLine line = (SiGeoLine)obj;
				return SegmentInside(new SiSegment(line.P1,line.P2),prec);
			}

			if(obj.GeoType == ObjType.POLYLINE)
			{
				return PolylineInside((SiGeoPolyline)obj,prec);
			}

			if(obj.GeoType == ObjType.ARC)
			{
				SiGeoArc arc = (SiGeoArc)obj;
				return SegmentInside(new SiSegment(arc.P1,arc.Bulge,arc.P2),prec);
			}

			if(obj.GeoType == ObjType.CIRCLE)
			{
				SiGeoPolyline pline = new SiGeoPolyline((SiGeoCircle)obj);
				return PolylineInside(pline,prec);
			}

			if(obj.GeoType == ObjType.DIMENSION)
			{
				SiGeoDimension dim = (SiGeoDimension)obj;
				// A dimension is judged by its line and its text: if both are inside, the weaker
				// result wins (2 and 1 give 1); if both are outside, the result nearer zero wins
				// (-2 and -1 give -1); any mix gives 0.
				int inline = ObjectInside(dim.Line,prec);
				int intext = ObjectInside(dim.Text,prec);
				if(inline>0 && intext>0)
				{
					return Math.Min(inline,intext);
				}
				else if(inline<0 && intext<0)
				{
					return Math.Max(inline,intext);
				}
				else
				{
					return 0;
				}
			}

			if(obj.GeoType == ObjType.TEXT)
			{
				SiGeoText text = (SiGeoText)obj;			
				// Text is judged by the rectangle from text.Rectangle().
				return PolylineInside(text.Rectangle(),prec);
			}

			if(obj.GeoType == ObjType.INSERT)
			{
				SiGeoInsert insert = (SiGeoInsert)obj;			
				// An insert is judged by its insertion point alone.
				return ObjectInside(new SiGeoPoint(insert.InsertionPoint),prec);
			}

			if(obj.GeoType == ObjType.IMAGE)
			{
                SiGeoImage image = (SiGeoImage)obj;
                // An image is tested as the closed axis-aligned rectangle spanned from its
                // insertion point by Width and Height.
                SiGeoPolyline pline = new SiGeoPolyline()
                {
                    isclosed = true
                };
                pline.Add(image.InsertionPoint.Clone());
				pline.Add(new SiPoint(image.InsertionPoint.X+image.Width,image.InsertionPoint.Y));
				pline.Add(new SiPoint(image.InsertionPoint.X+image.Width,image.InsertionPoint.Y+image.Height));
				pline.Add(new SiPoint(image.InsertionPoint.X,image.InsertionPoint.Y+image.Height));
				return PolylineInside(pline,prec);
			}
			// Object types not listed here are reported as completely outside.
			return -2;
		}

		public int PolylineInside(SiGeoPolyline poly, double prec)
		{
			int n = poly.NumVerts;
			// Adding one for closed input makes the loop bound n-1 cover the closing segment as
			// well.
			if(poly.isclosed == true)
				n += 1;

			bool pin = false, pon = false, mon = false, mout = false;		
			
			for(int i=0; i<n-1; i++)
			{
				int seginside = SegmentInside(poly.Segment(i),prec);
				// A crossing segment, or any mix of inside results (pin/pon) with outside results
				// (mon/mout), settles the answer as 0 at once.
				if(seginside == 0)
				{
					return 0;
				}
				if(seginside == 2)
				{
					pin = true;
				}
				if(seginside == 1)
				{
					pon = true;
				}
				if(seginside == -1)
				{
					mon = true;
				}
				if(seginside == -2)
				{
					mout = true;
				}

				if((pon || pin) && (mon || mout))
				{
					return 0;
				}			
			}

			// positif on, no mixed
			if(pon && pin)
			{
				return 1;
			}
			// positif in, no mon no mixed
			else if(pin)
			{
				return 2;
			}
			// negativ on, no mixed
			else if(mon && mout)
			{
				return -1;
			}
			// negativ out, no pon no mixed
			else if (mout)
			{
				return -2;
			}
			// Reached when every segment only touches with none fully inside or outside (only pon
			// or only mon set), or when there are no segments at all.
			return 0;		
		}

		public int SegmentInside(SiSegment seg, double prec)
		{
			int inp1 = PointInside(seg.P1,prec);
			int inp2 = PointInside(seg.P2,prec);

			// A zero sum covers one endpoint inside with the other outside, and both endpoints on
			// the outline; an on-outline endpoint paired with an inside or outside one passes this
			// test but ends at the final return 0.
			if(inp1+inp2 == 0)
				return 0;

			SiPointList parr = new SiPointList();
			// Intersections are found without extending either segment, so only real contacts
			// count.
			int nint = IntersectWithSegment(seg,false,ref parr);

			if(inp1>0 && inp2>0)
			{
				// Both ends inside: no contact means fully inside, one contact means touching, and
				// two contacts closer than prec count as one touch; more contacts fall through to
				// 0.
				if(nint == 0)
				{
					return 2;
				}
				if(nint == 1)
				{
					return 1;
				}
				if(nint == 2)
				{
					if(parr[0].DistanceTo(parr[1])<prec)	// touch
						return 1;
					else
						return 0;
				}
			}
			
			if(inp1<0 && inp2<0)
			{
				// The same reasoning as for inside, mirrored: no contact gives -2 and a single
				// touch gives -1.
				if(nint == 0)
				{
					return -2;
				}
				if(nint == 1)
				{
					return -1;
				}
				if(nint == 2)
				{
					if(parr[0].DistanceTo(parr[1])<prec)	// touch
						return -1;
					else
						return 0;
				}
			}
			
			return 0;
		}

		public double NearestPoint(SiPoint pFrom, ref SiPoint pNearest)
		{
			SiSegment seg;
			// Returns the distance and fills pNearest from the closest segment; an empty polyline
			// returns 1e10 and leaves pNearest unchanged.
			if(GetSegmentAtPoint(pFrom,out seg)>=0)
				return seg.NearestPoint(pFrom,ref pNearest);
			else
				return 1e10;
		}

		public int GetSegmentAtPoint(SiPoint pt, out SiSegment seg)
		{
			// A linear scan keeps the first segment with the smallest distance, because the
			// comparison is strict, so a point on a shared vertex maps to the earlier segment; an
			// empty polyline returns -1 with seg null.
			seg = null;
			if(NumVerts==0)
				return -1;
			int vn = NumVerts;
			if(!IsClosed)
				vn--;
			SiPoint pNearest = new SiPoint();
			double d = Segment(0).NearestPoint(pt,ref pNearest);
			int nearestIx = 0;

			for(int i=1;i<vn;i++)
			{
				double dnew = Segment(i).NearestPoint(pt,ref pNearest);
				if(dnew < d)
				{
					d = dnew;
					nearestIx = i;
				}
			}
			seg = new SiSegment(Segment(nearestIx));
			return nearestIx;
		}

		public double OrientAngle
		{
			get
			{
				int n = NumVerts;
				double angsum = 0;
				// Adds the turn within each segment and the turn at each vertex into the next
				// segment, wrapping through Segment(i+1), so the outline is treated as closed. For
				// a square each straight segment adds zero and each corner a quarter turn, so the
				// four corners make one full turn whose sign gives the winding direction.
				for(int i=0;i<n;i++)
				{
					// no clockwise rotation correction
					//
					//		Ri+1				  Ri+1         
					//	 Ri+90	          M    /  M        
					//      .------>---.    Ri     .      dM = -90 + angdiffR
					//      |          |          | |     
					//      ^          v          ^ v     
					//      |          |          | |     
					//      '---<------'    Ri-90  '         dM = 90 + angdiifR 

					double dM = SiAngle.AngleDiff(Segment(i).StartDirection,Segment(i).EndDirection);
					// For a clockwise arc (negative bulge), the sweep is shifted down by 2π so it
					// counts as a turn the other way.
					if(Bulge(i)<0)
						dM -= SiAngle.Rad360;
					angsum += dM;

					// clockwise rotation correction 
					//
					//		Mi+1                  Mi+1         
					//	          M+90	    /  M        
					//      .------>---.    .      .      dM = angdiff Mi+1-Ri+1 or 
					//      |          |    |     /       dM = angdiff Mi+1-Ri+1 - 360 
					//      ^          v    ^    /        
					//      |          |    |   / M       dM = angdiff Ri+1-Mi+1 or 
					//      '---<------'    Mi M        dM = angdiff Ri+1-Mi+1 + 360 

					dM = SiAngle.AngleDiff(Segment(i).EndDirection,Segment(i+1).StartDirection);
					// The turn at a vertex is folded into (-π, π], so a sharp change of direction
					// counts as the smaller turn.
					if(dM>SiAngle.Rad180)
					{
						dM -= SiAngle.Rad360;
					}
					angsum += dM;
				}	
				return angsum;
			}
		}

		public SiGeoPolyline ShiftLeft(int shifts)
		{
			if(shifts == 0)
				return this;
			if(shifts<0)
			{
				ShiftRight(-shifts);
				return this;
			}

			// Each pass rotates the vertices left by one, so shifting A,B,C by one gives B,C,A;
			// bulges move with their vertices, so a closed outline keeps the same segments and the
			// cost is shifts × NumVerts copies.
			int c = NumVerts-1;
			for(int ii=0;ii<shifts;ii++)
			{
				SiVertex v = new SiVertex(Vertex(0));
				for(int i=0;i<c;i++)
				{
					SetVertex(i,Vertex(i+1));
				}
				SetVertex(c,v);
			}
			return this;
		}

		public SiGeoPolyline ShiftRight(int shifts)
		{
			if(shifts == 0)
				return this;
			if(shifts<0)
			{
				ShiftLeft(-shifts);
				return this;
			}

			// Each pass rotates right by one, so A,B,C becomes C,A,B; at i = 0 the wrapped read
			// Vertex(-1) is overwritten at once by the saved last vertex.
			int c = NumVerts-1;
			for(int ii=0;ii<shifts;ii++)
			{
				SiVertex v = new SiVertex(Vertex(c));
				for(int i=c;i>=0;i--)
				{
					SetVertex(i,Vertex(i-1));
				}
				SetVertex(0,v);
			}
			return this;
		}

		public SiPoint PStart
		{
			get { return Point(0); }
		}

		public SiPoint PEnd
		{
			get 
			{
				// A closed outline ends where it starts, because the closing segment returns to
				// vertex 0.
				if(isclosed)
					return Point(0);
				return Point(NumVerts-1);
			}
		}

		public bool JoinSegment(ref SiGeoObjectList list, ref SiGeoObjectList used, double prec)
		{

			// The endpoints are captured before any Reverse below; each match returns at once, so
			// stale values are never reused.
			SiPoint pstart = this.PStart;
			SiPoint pend = this.PEnd;

			// Joins at most one open polyline, line or arc, tried in that order, by reversing this
			// polyline and/or the candidate so that this end meets the candidate's start; the
			// candidate is a copy, so reversing it leaves the listed object unchanged.
			SiGeoObjectList polylineList = list.SelectObjectsOfType(ObjType.POLYLINE);
			for(int i=0;i<polylineList.Count;i++)
			{
				SiGeoPolyline cpl = new SiGeoPolyline((SiGeoPolyline)polylineList[i]);
				if(cpl.IsClosed)
					continue;
				bool joined = false;
				if(pend.DistanceTo(cpl.PStart) < prec)
				{
					joined = true;
				}
				else if(pend.DistanceTo(cpl.PEnd) < prec)
				{
					cpl.Reverse();
					joined = true;
				}
				else if(pstart.DistanceTo(cpl.PStart) < prec)
				{
					this.Reverse();
					joined = true;
				}
				else if(pstart.DistanceTo(cpl.PEnd) < prec)
				{
					this.Reverse();
					cpl.Reverse();
					joined = true;
				}

				if(joined)
				{
					// The last vertex duplicates the candidate's first point, so it is dropped and
					// the candidate's first vertex, with the bulge of its first segment, takes its
					// place.
					this.VertexList.RemoveAt(NumVerts-1);
					this.VertexList.AddRange(cpl.VertexList);
					// The joined object moves from list to used and is removed from the working
					// selection as well.
					used.Add(polylineList[i]);
					list.RemoveObject(polylineList[i]);
					polylineList.RemoveAt(i);
					// If the result now meets itself, the repeated end vertex is removed and the
					// outline is marked closed.
					if(this.PStart.DistanceTo(this.PEnd) < prec)
					{
						this.VertexList.RemoveAt(NumVerts-1);
						this.IsClosed = true;
					}
					return true;
				}
			}

			SiGeoObjectList lineList = list.SelectObjectsOfType(ObjType.LINE);
			for(int i=0;i<lineList.Count;i++)
			{
				SiGeoPolyline cpl = new SiGeoPolyline((SiGeoLine)lineList[i]);
				bool joined = false;
				if(pend.DistanceTo(cpl.PStart) < prec)
				{
					joined = true;
				}
				else if(pend.DistanceTo(cpl.PEnd) < prec)
				{
					cpl.Reverse();
					joined = true;
				}
				else if(pstart.DistanceTo(cpl.PStart) < prec)
				{
					this.Reverse();
					joined = true;
				}
				else if(pstart.DistanceTo(cpl.PEnd) < prec)
				{
					this.Reverse();
					cpl.Reverse();
					joined = true;
				}

				if(joined)
				{
					this.VertexList.RemoveAt(NumVerts-1);
					this.VertexList.AddRange(cpl.VertexList);
					used.Add(lineList[i]);
					list.RemoveObject(lineList[i]);
					lineList.RemoveAt(i);
					if(this.PStart.DistanceTo(this.PEnd) < prec)
					{
						this.VertexList.RemoveAt(NumVerts-1);
						this.IsClosed = true;
					}
					return true;
				}
			}

			SiGeoObjectList arcList = list.SelectObjectsOfType(ObjType.ARC);
			for(int i=0;i<arcList.Count;i++)
			{
				SiGeoPolyline cpl = new SiGeoPolyline((SiGeoArc)arcList[i]);
				bool joined = false;
				if(pend.DistanceTo(cpl.PStart) < prec)
				{
					joined = true;
				}
				else if(pend.DistanceTo(cpl.PEnd) < prec)
				{
					cpl.Reverse();
					joined = true;
				}
				else if(pstart.DistanceTo(cpl.PStart) < prec)
				{
					this.Reverse();
					joined = true;
				}
				else if(pstart.DistanceTo(cpl.PEnd) < prec)
				{
					this.Reverse();
					cpl.Reverse();
					joined = true;
				}

				if(joined)
				{
					this.VertexList.RemoveAt(NumVerts-1);
					this.VertexList.AddRange(cpl.VertexList);
					used.Add(arcList[i]);
					list.RemoveObject(arcList[i]);
					arcList.RemoveAt(i);
					if(this.PStart.DistanceTo(this.PEnd) < prec)
					{
						this.VertexList.RemoveAt(NumVerts-1);
						this.IsClosed = true;
					}
					return true;
				}
			}

			return false;
		}

		public int IntersectWithSegment(SiSegment segIn, bool extSeg, ref SiPointList parr)
		{
			parr.Clear();
			int vn = this.NumVerts-1;
			if(this.IsClosed)
				vn++;

			// extSeg selects ConstIntersect.ExtendArg instead of ExtendNone for every segment
			// test.
			SiGeoObject.ConstIntersect ext = ConstIntersect.ExtendNone;
			if(extSeg)
				ext = ConstIntersect.ExtendArg;

			SiPoint pp1 = new SiPoint();
			SiPoint pp2 = new SiPoint();

			for(int i=0;i<vn;i++)
			{
				SiSegment cseg = this.Segment(i);
				int nint = cseg.IntersectWithSegment(segIn,ext,ref pp1,ref pp2);
				if(nint>0)
				{
					parr.Add(new SiPoint(pp1));
					if(nint>1) 
						parr.Add(new SiPoint(pp2));
				}
			}
			// A crossing at a shared vertex is reported by both neighbouring segments, so
			// near-equal points are purged at MPrec before counting; SegmentInside relies on this
			// count.
			parr.Purge(SiBase.MPrec);
			return parr.Count;
		}

		public int IntersectWithPolyline(SiGeoPolyline polyIn, ref SiPointList parr)
		{
			parr.Clear();
			int nin = polyIn.NumVerts-1;
			if(polyIn.IsClosed)
				nin++;

			// Each segment of polyIn is intersected with the whole of this polyline, and the
			// points are merged and purged the same way.
			for(int i=0;i<nin;i++)
			{
				SiPointList parr1 = new SiPointList();
				if(this.IntersectWithSegment(polyIn.Segment(i),false,ref parr1)>0)
				{
					parr.AddRange(parr1.Clone());
				}
			}
			parr.Purge(SiBase.MPrec);
			return parr.Count;
		}

		public void Purge(double tol)
		{
			// Removes the later vertex of any neighbouring pair closer than tol, keeping the
			// earlier vertex and its bulge, then restarts from the end; for example, A,A',B with
			// |AA'| < tol becomes A,B.
			for(int i=NumVerts-1;i>0;i--)
			{
				if(Point(i).DistanceTo(Point(i-1))<tol)
				{					
					vertexList.RemoveAt(i);
					Purge(tol);
					return;
				}
			}
			// Fewer than two remaining vertices cannot form a segment, so the list is emptied.
			if(NumVerts<2)
			{
				vertexList.Clear();
			}
			else
			{
				// Matching first and last points are merged by dropping the last one and closing
				// the outline.
				if(Point(0).DistanceTo(Point(NumVerts-1))<tol)
				{
					vertexList.RemoveAt(NumVerts-1);
					isclosed = true;
				}
			}
		}

		public SiGeoPolyline ExtractPortion(double dist1, double dist2)
		{
			SiGeoPolyline poly = new SiGeoPolyline();
			// The distances are swapped so that dist1 is never greater than dist2.
			if(dist1 > dist2)
			{
				double h = dist1;
				dist1 = dist2;
				dist2 = h;
			}

			SiPoint p1 = PointAtDistance(dist1);
			SiPoint p2 = PointAtDistance(dist2);

			if(Double.IsNaN(p1.X) || Double.IsNaN(p2.X))
				return poly;

			SiSegment seg1 = null;
			SiSegment seg2 = null;

			int n1 = GetSegmentAtPoint(p1, out seg1);
			int n2 = GetSegmentAtPoint(p2, out seg2);

			// If the first point maps to a later segment than the second, an empty polyline is
			// returned.
			if(n1>n2)		// reversed 
				return poly;

			// Both points on one segment give a two-point polyline; points are added without
			// bulges, so an arc portion becomes its chord.
			if(n1 == n2)
			{
				poly.Add(p1);
				poly.Add(p2);
				return poly;
			}

			// Example for open (0,0),(1,0),(1,1) with distances 0.5 and 1.5: p1 = (0.5,0) on
			// segment 0 and p2 = (1,0.5) on segment 1 give (0.5,0),(1,0),(1,0.5); the purge at
			// 10×MPrec drops p1 or p2 if it coincides with a vertex.
			poly.Add(p1);
			for(int i=(n1+1);i<n2+1;i++)
			{
				poly.Add(Point(i));
			}
			poly.Add(p2);
			poly.Purge(SiBase.MPrec*10);
			return poly;
		}

		public int SplitAtDistance(double dist, out SiGeoPolyline poly1, out SiGeoPolyline poly2)
		{
			poly1 = null;
			poly2 = null;

			// A cut at the very start or end leaves one open copy of the whole outline in poly2 or
			// poly1, with the other set to null, and returns 1.
			if(dist < SiBase.MPrec)
			{
				poly2 = (SiGeoPolyline)this.Clone();
				poly2.isclosed = false;
				return 1;
			}
			if(dist>Length-SiBase.MPrec)
			{				
				poly1 = (SiGeoPolyline)this.Clone();
				poly1.isclosed = false;
				return 1;
			}
		
			SiSegment seg;
			int n = GetSegmentAtPoint(PointAtDistance(dist), out seg);
			if(seg == null)
				return 0;
			// d is the distance to the start vertex of segment n, so dist-d is the cut position
			// within that segment.
			double d = DistanceAtPoint(Point(n));
			SiSegment seg1, seg2;
			seg.SplitAtDistance(dist-d,out seg1,out seg2);

			poly1 = (SiGeoPolyline)this.Clone();
			poly1.isclosed = false;
			// poly1 keeps vertices 0..n-1 and ends with the first part of the cut segment.
			poly1.vertexList.RemoveRange(n,NumVerts-n);
			if(seg1!=null)
			{
				poly1.vertexList.Add(new SiVertex(seg1.P1,seg1.Bulge));
				poly1.vertexList.Add(new SiVertex(seg1.P2));
			}

			poly2 = (SiGeoPolyline)this.Clone();
			poly2.isclosed = false;
			poly2.vertexList.Clear();
			// poly2 starts at the cut point, continues through vertices n+1 onward, and for a
			// closed outline ends back at vertex 0, so both pieces are open.
			if(seg2!=null)
				poly2.vertexList.Add(new SiVertex(seg2.P1,seg2.Bulge));
			for(int i=n+1;i<NumVerts;i++)
			{
				poly2.vertexList.Add(this.Vertex(i).Clone());
			}
			if(isclosed)
			{
				poly2.vertexList.Add(this.Vertex(0).Clone());
			}
			
			// Pieces that purge to fewer than two vertices become null, and the return value
			// counts the pieces that remain.
			poly1.Purge(SiBase.MPrec);
			if(poly1.NumVerts<2) 
				poly1 = null;

			poly2.Purge(SiBase.MPrec);
			if(poly2.NumVerts<2) 
				poly2 = null;

			if(poly1!=null && poly2!=null)
				return 2;
			else if(poly1 == null && poly2 == null)
				return 0;
			else
				return 1;
		}

		// smooths a noisy outline
		//
		public SiGeoPolyline PolylineSmooth(double midnoise, int grad)
		{
			// Fewer than four vertices return null. Each of the grad passes smooths the previous
			// pass's result, and with grad = 0 the method returns this object itself.
			if(NumVerts<4)
				return null;

			// The smallest fraction of a step that PolySmoothSub keeps.
			double minfakt = 0.1;

			SiGeoPolyline polywork = this;
			for(int i=0;i<grad;i++)
			{
				polywork = ExecuteSmoothSub(polywork,midnoise,minfakt);
			}

			if(polywork == null)
				return null;
			// An open polyline keeps its original end vertices, so smoothing does not shorten or
			// move its ends.
			if(!IsClosed)
			{
				polywork.SetVertex(0,this.Vertex(0));
				polywork.SetVertex(polywork.NumVerts-1,this.Vertex(NumVerts-1));
			}
			return polywork;
		}

		private static SiGeoPolyline ExecuteSmoothSub(SiGeoPolyline polyorg, double midnoise, double minfakt)
		{		
			// distribute vertices along poyline
			SiGeoPolyline polyspaced = SiGeoPolyline.PolyMaxVertexDist(polyorg,10*midnoise);

			// uniform direction
			SiGeoPolyline poly1 = SiGeoPolyline.PolySmoothSub(polyspaced,midnoise,minfakt);
			// reverse direction
			polyspaced.Reverse();
			SiGeoPolyline poly2 = SiGeoPolyline.PolySmoothSub(polyspaced,midnoise,minfakt);
			poly2.Reverse();
			
			// combine both
			SiGeoPolyline polyres = new SiGeoPolyline(polyorg);
			// Starts from a copy of polyorg's attributes; poly1 has at least as many vertices as
			// polyorg, and SetVertex appends past the end, so the result takes poly1's vertex
			// count with each point the midpoint of the two passes and no bulges.
			for(int i=0;i<poly1.NumVerts;i++)
			{
				polyres.SetVertex(i,
					new SiVertex(
					new SiPoint((poly1.Point(i).X+poly2.Point(i).X)/2,
					(poly1.Point(i).Y+poly2.Point(i).Y)/2)
					));
			}

			return polyres;
		}

		private static SiGeoPolyline PolySmoothSub(SiGeoPolyline polyorg, double midnoise, double minfakt)
		{
			SiGeoPolyline polysmoothed = new SiGeoPolyline(polyorg);

			for( int i=0 ; i < polysmoothed.NumVerts ; i++ )
			{
				// Open ends serve as no pivot, because the first vertex has no predecessor and the
				// last has no successor.
				if( i == 0 && polysmoothed.IsClosed == false ) 
					continue;
				if( i == polysmoothed.NumVerts-1 && polysmoothed.IsClosed == false ) 
					continue;

				// Works on the copy as it is updated, so each moved vertex becomes the basis for
				// placing the next one.
				double prevDir = polysmoothed.Point(i-1).AngleTo(polysmoothed.Point(i));				
				SiPoint curPoint = polysmoothed.Point(i);
				SiPoint nextPoint = polysmoothed.Point(i+1);
				double nextDir = curPoint.AngleTo(nextPoint);
			
				double midAngle = SiAngle.AngleDiff(prevDir,nextDir);
				if( midAngle > SiAngle.Rad180 )
					midAngle -= SiAngle.Rad360;
				
				double dist = curPoint.DistanceTo(nextPoint);

				SiPoint newNext = new SiPoint(curPoint);

				// Short steps shrink more than long ones; with midnoise 1 a step of 1 keeps 0.55
				// of its length, a step of 9 keeps 0.91, and a zero-length step gives infinity in
				// the division and keeps minfakt.
				double aktfakt = minfakt + (1 - minfakt) / ((midnoise / dist) + 1);
				newNext.Polar(prevDir+midAngle,aktfakt*dist);
		
				// For a closed outline the last pivot's successor is vertex 0, so that vertex is
				// the one moved.
				if( i+1 == polysmoothed.NumVerts )
				{
					polysmoothed.SetVertex(0,new SiVertex(newNext));
				}
				else
				{
					polysmoothed.SetVertex(i+1,new SiVertex(newNext));
				}
			}

			return polysmoothed;
		}
		
		private static SiGeoPolyline PolyMaxVertexDist(SiGeoPolyline polyorg, double dist)
		{
			SiGeoPolyline polydist = new SiGeoPolyline(polyorg);

			int i = 0;
			do
			{						
				// d1 and d2 are the distances along the polyline of this vertex and the next; for
				// the last vertex the end is Length, which equals d1 when the polyline is open, so
				// nothing is added there.
				double d1 = polydist.DistanceAtPoint(polydist.Point(i));
				double d2 = 0;
				if(i == polydist.NumVerts - 1)
				{
					d2 = polydist.Length;
				}
				else
				{
					d2 = polydist.DistanceAtPoint(polydist.Point(i+1));
				}
				double a = d1+dist;
				// new point in polyline
				if(d2 > d1+1.5*dist) 
					polydist.InsertVertex(i+1,new SiVertex(polydist.PointAtDistance(a)));
				i++;
			}
			while(i<polydist.NumVerts);

			return polydist;
		}
	}
}
