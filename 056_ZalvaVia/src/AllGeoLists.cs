/*
 * Groups a drawing's shapes into one typed list per kind and applies operations across all of
 * them. Each transform forwards to every typed list in place and returns this, so calls can be
 * chained. The point-pair and Polar overloads reduce to the basic Move and Mirror. AddObject sorts
 * a shape into its list by GeoType, AsSiGeoObjectList flattens the lists back in a fixed order,
 * and Clone clones each list. The 3D line list takes part in Append, Move, Rotate, Clone and
 * flattening. It is skipped by TotalCount, Scale, Mirror, MinMaxPoint and ReadFromDxf.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaVia
{
    public class AllGeoLists
    {
        SiGeoPointList points = new SiGeoPointList();
        SiGeoLineList lines = new SiGeoLineList();
        SiGeoArcList arcs = new SiGeoArcList();
        SiGeoCircleList circles = new SiGeoCircleList();
        SiGeoPolylineList polylines = new SiGeoPolylineList();
        SiGeoInsertList inserts = new SiGeoInsertList();
        SiGeoTextList textes = new SiGeoTextList();
        SiGeoLine3dList lines3d = new SiGeoLine3dList();

        public AllGeoLists()
        {
        }

        public SiGeoPointList Points { set { points = value; } get { return points; } }
        public SiGeoLineList Lines { set { lines = value; } get { return lines; } }
        public SiGeoArcList Arcs { set { arcs = value; } get { return arcs; } }
        public SiGeoCircleList Circles { set { circles = value; } get { return circles; } }
        public SiGeoPolylineList Polylines { set { polylines = value; } get { return polylines; } }
        public SiGeoInsertList Inserts { set { inserts = value; } get { return inserts; } }
        public SiGeoTextList Textes { set { textes = value; } get { return textes; } }
        public SiGeoLine3dList Lines3d { set { lines3d = value; } get { return lines3d; } }

        /// <summary>
        /// Sums seven of the eight lists; lines3d is not counted, so a drawing holding only 3D
        /// lines reports 0.
        /// </summary>
        public int TotalCount()
        {
            return Points.Count + Lines.Count + Circles.Count + Arcs.Count  + Polylines.Count + Inserts.Count + Textes.Count;
        }

        /// <summary>
        /// Adds each of toadd's lists to the end of the matching list here, kind by kind, including
        /// the 3D lines.
        /// </summary>
        public void Append(AllGeoLists toadd)
        {
            points.AddRange(toadd.Points);
            lines.AddRange(toadd.Lines);
            arcs.AddRange(toadd.Arcs);
            circles.AddRange(toadd.Circles);
            polylines.AddRange(toadd.Polylines);
            inserts.AddRange(toadd.Inserts);
            textes.AddRange(toadd.Textes);
            lines3d.AddRange(toadd.lines3d);
        }

        /// <summary>
        /// The point list takes float offsets, so dx and dy are narrowed for points only. For
        /// example, 0.1 becomes about 0.10000000149 there, while the other lists get the full
        /// double. 3D lines get a z offset of 0, so their Z values stay unchanged.
        /// </summary>
        public AllGeoLists Move(double dx,double dy)
        {
            points.Move((float)dx, (float)dy);
            lines.Move(dx, dy);
            arcs.Move(dx, dy);
            circles.Move(dx, dy);
            polylines.Move(dx, dy);
            inserts.Move(dx, dy);
            textes.Move(dx, dy);
            lines3d.Move(dx, dy,0.0);
            return this;
        }

        /// <summary>
        /// Rotates every list about p by rad. 3D lines are turned about the Z axis through (p.X,
        /// p.Y, 0), so their Z values are kept.
        /// </summary>
        public AllGeoLists Rotate(SiPoint p,double rad)
        {
            points.Rotate(p,rad);
            lines.Rotate(p, rad);
            arcs.Rotate(p, rad);
            circles.Rotate(p, rad);
            polylines.Rotate(p, rad);
            inserts.Rotate(p, rad);
            textes.Rotate(p, rad);
            lines3d.RotateZ(new SiPoint3d(p.X,p.Y,0), rad);
            return this;
        }

        /// <summary>
        /// Scales about p by factor; 3D lines are left at their size and position.
        /// </summary>
        public AllGeoLists Scale(SiPoint p, double factor)
        {
            points.Scale(p, factor);
            lines.Scale(p, factor);
            arcs.Scale(p, factor);
            circles.Scale(p, factor);
            polylines.Scale(p, factor);
            inserts.Scale(p, factor);
            textes.Scale(p, factor); 
            return this;
        }

        /// <summary>
        /// Mirrors across the axis through p at angle rad; 3D lines are not mirrored.
        /// </summary>
        public AllGeoLists Mirror(SiPoint p, double rad)
        {
            points.Mirror(p, rad);
            lines.Mirror(p, rad);
            arcs.Mirror(p, rad);
            circles.Mirror(p, rad);
            polylines.Mirror(p, rad);
            inserts.Mirror(p, rad);
            textes.Mirror(p, rad);
            return this;
        }

        /// <summary>
        /// The offset is to minus from. For example, from (1, 2) to (4, 6) moves everything by (3,
        /// 4).
        /// </summary>
        public AllGeoLists Move(SiPoint from,SiPoint to)
        {
            return Move(to.X - from.X, to.Y - from.Y);
        }

        /// <summary>
        /// Converts a direction and distance into an offset. For example, dist 10 at rad π/2 moves
        /// by about (0, 10).
        /// </summary>
        public AllGeoLists Polar(double rad,double dist)
        {
            return Move(dist * Math.Cos(rad), dist * Math.Sin(rad));
        }

        /// <summary>
        /// The axis through p1 and p2 becomes a point plus the angle from p1 to p2, then goes to
        /// the angle-based Mirror.
        /// </summary>
        public AllGeoLists Mirror(SiPoint p1,SiPoint p2)
        {
            return Mirror(p1,p1.AngleTo(p2));
        }

        /// <summary>
        /// Chooses the list by GeoType and casts, so GeoType must match the object's actual class.
        /// Kinds not listed here, such as IMAGE or VERTEXLIST, are passed over without error and
        /// nothing is added.
        /// </summary>
        public AllGeoLists AddObject(SiGeoObject obj)
        {
            if (obj.GeoType == SiGeoObject.ObjType.POINT)
            {
                Points.Add((SiGeoPoint)obj);
            }
            else if (obj.GeoType == SiGeoObject.ObjType.LINE)
            {
                Lines.Add((SiGeoLine)obj);
            }
            else if (obj.GeoType == SiGeoObject.ObjType.ARC)
            {
                Arcs.Add((SiGeoArc)obj);
            }
            else if (obj.GeoType == SiGeoObject.ObjType.CIRCLE)
            {
                Circles.Add((SiGeoCircle)obj);
            }
            else if (obj.GeoType == SiGeoObject.ObjType.POLYLINE)
            {
                Polylines.Add((SiGeoPolyline)obj);
            }
            else if (obj.GeoType == SiGeoObject.ObjType.TEXT)
            {
                Textes.Add((SiGeoText)obj);
            }
            else if (obj.GeoType == SiGeoObject.ObjType.INSERT)
            {
                Inserts.Add((SiGeoInsert)obj);
            }
            else if (obj.GeoType == SiGeoObject.ObjType.LINE3D)
            {
                lines3d.Add((SiGeoLine3d)obj);
            }
            return this;
        }

        /// <summary>
        /// Computes the overall bounding box. It starts pmin at +MaxValue and pmax at
        /// double.MinValue (the most negative double), so the first non-empty list sets both
        /// corners. If all checked lists are empty, pmin stays above pmax, which callers can test.
        /// Only points, lines, arcs, circles and polylines contribute; inserts, texts and 3D lines
        /// do not.
        /// </summary>
        public void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
        {
            pmin = new SiPoint(double.MaxValue, double.MaxValue);
            pmax = new SiPoint(double.MinValue, double.MinValue);
            if (points.Count > 0)
            {
                SiPoint pomin, pomax;
                points.MinMaxPoint(out pomin, out pomax);
                pmin.X = Math.Min(pmin.X, pomin.X);
                pmin.Y = Math.Min(pmin.Y, pomin.Y);
                pmax.X = Math.Max(pmax.X, pomax.X);
                pmax.Y = Math.Max(pmax.Y, pomax.Y);
            }
            if (lines.Count > 0)
            {
                SiPoint pomin, pomax;
                lines.MinMaxPoint(out pomin, out pomax);
                pmin.X = Math.Min(pmin.X, pomin.X);
                pmin.Y = Math.Min(pmin.Y, pomin.Y);
                pmax.X = Math.Max(pmax.X, pomax.X);
                pmax.Y = Math.Max(pmax.Y, pomax.Y);
            }
            if (arcs.Count > 0)
            {
                SiPoint pomin, pomax;
                arcs.MinMaxPoint(out pomin, out pomax);
                pmin.X = Math.Min(pmin.X, pomin.X);
                pmin.Y = Math.Min(pmin.Y, pomin.Y);
                pmax.X = Math.Max(pmax.X, pomax.X);
                pmax.Y = Math.Max(pmax.Y, pomax.Y);
            }
            if (circles.Count > 0)
            {
                SiPoint pomin, pomax;
                circles.MinMaxPoint(out pomin, out pomax);
                pmin.X = Math.Min(pmin.X, pomin.X);
                pmin.Y = Math.Min(pmin.Y, pomin.Y);
                pmax.X = Math.Max(pmax.X, pomax.X);
                pmax.Y = Math.Max(pmax.Y, pomax.Y);
            }
            if (polylines.Count > 0)
            {
                SiPoint pomin, pomax;
                polylines.MinMaxPoint(out pomin, out pomax);
                pmin.X = Math.Min(pmin.X, pomin.X);
                pmin.Y = Math.Min(pmin.Y, pomin.Y);
                pmax.X = Math.Max(pmax.X, pomax.X);
                pmax.Y = Math.Max(pmax.Y, pomax.Y);
            }
        }

        /// <summary>
        /// On success, replaces seven of the lists with the reader's lists; lines3d keeps its
        /// current contents. On failure, nothing here changes.
        /// </summary>
        public bool ReadFromDxf(string filename)
        {
            SiReadDxf read = new SiReadDxf();
            bool erg = read.LoadDxfFile(filename);
            if (erg)
            {
                Points = read.GesamtListe.GeoObjects.Points;
                Lines = read.GesamtListe.GeoObjects.Lines;
                Arcs = read.GesamtListe.GeoObjects.Arcs;
                Circles = read.GesamtListe.GeoObjects.Circles;
                Polylines = read.GesamtListe.GeoObjects.Polylines;
                Inserts = read.GesamtListe.GeoObjects.Inserts;
                Textes = read.GesamtListe.GeoObjects.Textes;
            }
            return erg;
        }

        /// <summary>
        /// Builds the new container from each list's own Clone, including lines3d.
        /// </summary>
        public AllGeoLists Clone()
        {
            return new AllGeoLists() { points = points.Clone(), lines = lines.Clone(), arcs = arcs.Clone(), circles = circles.Clone(), polylines = polylines.Clone(), inserts = inserts.Clone(), textes = textes.Clone(), lines3d = lines3d.Clone() };
        }

        /// <summary>
        /// Flattens the lists in a fixed order: points, lines, arcs, circles, polylines, inserts,
        /// texts, then 3D lines. Callers can rely on this order when walking the result.
        /// </summary>
        public SiGeoObjectList AsSiGeoObjectList()
        {
            SiGeoObjectList liste = new SiGeoObjectList();
            liste.AddRange(points.AsSiGeoObjectList);
            liste.AddRange(lines.AsSiGeoObjectList);
            liste.AddRange(arcs.AsSiGeoObjectList);
            liste.AddRange(circles.AsSiGeoObjectList);
            liste.AddRange(polylines.AsSiGeoObjectList);
            liste.AddRange(inserts.AsSiGeoObjectList);
            liste.AddRange(textes.AsSiGeoObjectList);
            liste.AddRange(lines3d.AsSiGeoObjectList);
            return liste;
        }
    }
}
