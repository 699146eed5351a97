/*
 * Holds a set of polylines that are moved, rotated, scaled, mirrored, measured and restyled
 * together, and builds polylines out of loose geometry. Each transform is passed to every
 * SiGeoPolyline in place and returns this same list, so calls can be chained. The two-point forms
 * of Move and Mirror, and Polar, reduce to the offset or angle overloads. CreatePolylines takes
 * polyline, line and arc objects out of a caller's object list and grows each one into a chain by
 * repeated joining. It records the objects it consumes in a second list and puts lone lines and
 * arcs that joined nothing back into the source list at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ZalvaVia
{
    public class SiGeoPolylineList : List<SiGeoPolyline>
    {
        public SiGeoPolylineList Move(double dx, double dy)
        {
            foreach (var pl in this)
            {
                pl.Move(dx, dy);
            }

            return this;
        }

        /// <summary>
        /// Builds a new object list that holds the same polyline instances rather than copies, so a
        /// change made through either list reaches the same objects.
        /// </summary>
        public SiGeoObjectList AsSiGeoObjectList
        {
            get
            {
                var objList = new SiGeoObjectList();
                foreach (var plObj in this)
                {
                    objList.Add(plObj);
                }
                return objList;
            }
        }

        public SiGeoPolylineList Move(SiPoint from, SiPoint to)
        {
            return Move(to.X - from.X, to.Y - from.Y);
        }

        /// <summary>
        /// Offsets every polyline by dist along direction rad (radians, counterclockwise from +X);
        /// for example, rad π/2 with dist 3 moves everything by (0, 3) up to rounding.
        /// </summary>
        public SiGeoPolylineList Polar(double rad, double dist)
        {
            return Move(dist * Math.Cos(rad), dist * Math.Sin(rad));
        }

        public SiGeoPolylineList Rotate(SiPoint p, double rad)
        {
            foreach (var pl in this)
            {
                pl.Rotate(p, rad);
            }

            return this;
        }

        public SiGeoPolylineList Scale(SiPoint p, double factor)
        {
            foreach (var pl in this)
            {
                pl.Scale(p, factor);
            }

            return this;
        }

        public SiGeoPolylineList Scale(SiPoint p, double xfact, double yfact)
        {
            foreach (var pl in this)
            {
                pl.Scale(p, xfact, yfact);
            }

            return this;
        }

        public SiGeoPolylineList Mirror(SiPoint p, double rad)
        {
            foreach (var pl in this)
            {
                pl.Mirror(p, rad);
            }

            return this;
        }

        /// <summary>
        /// The mirror axis passes through p1 at the angle from p1 to p2.
        /// </summary>
        public SiGeoPolylineList Mirror(SiPoint p1, SiPoint p2)
        {
            return Mirror(p1, p1.AngleTo(p2));
        }

        /// <summary>
        /// Makes a deep copy through the SiGeoPolyline copy constructor, so transforming the clone
        /// leaves the original polylines untouched.
        /// </summary>
        public SiGeoPolylineList Clone()
        {
            var cloned = new SiGeoPolylineList();
            for (int i = 0; i < Count; i++)
            {
                cloned.Add(new SiGeoPolyline(this[i]));
            }

            return cloned;
        }

        /// <summary>
        /// For an empty list both points stay at the origin. Otherwise the box starts as the first
        /// polyline's box and is widened by each polyline's box; for example, boxes (0,0)-(2,1) and
        /// (1,-3)-(4,0) give pmin (0,-3) and pmax (4,1).
        /// </summary>
        public void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
        {
            pmin = new SiPoint();
            pmax = new SiPoint();

            if (Count == 0) { return; }

            this[0].MinMaxPoint(out pmin, out pmax);
            foreach (var pl in this)
            {
                pl.MinMaxPoint(out var localMin, out var localMax);
                pmin.X = Math.Min(pmin.X, localMin.X);
                pmin.Y = Math.Min(pmin.Y, localMin.Y);
                pmax.X = Math.Max(pmax.X, localMax.X);
                pmax.Y = Math.Max(pmax.Y, localMax.Y);
            }
        }

        public void SetColor(Color col)
        {
            foreach (var pl in this)
            {
                pl.Color = col;
            }
        }

        public void SetLayer(string layer)
        {
            foreach (var pl in this)
            {
                pl.Layer = layer;
            }
        }

        /// <summary>
        /// The return value is this list's Count, which also includes any polylines that were
        /// already in the list before the call.
        /// </summary>
        public int CreatePolylines(ref SiGeoObjectList lists, ref SiGeoObjectList used)
        {
            // The variable named lines holds POLYLINE objects and mixed holds LINE objects; all
            // three selections use the same tolerance, the shared MPrec.
            var lines = lists.SelectObjectsOfType(SiGeoObject.ObjType.POLYLINE);
            var mixed = lists.SelectObjectsOfType(SiGeoObject.ObjType.LINE);
            var arcs = lists.SelectObjectsOfType(SiGeoObject.ObjType.ARC);
            double tol = SiReferences.SiBase.MPrec;
            var notJoined = new SiGeoObjectList();

            while (lines.Count + mixed.Count + arcs.Count > 0)
            {
                while (lines.Count > 0)
                {
                    // Each polyline is removed from the source and recorded in used before any
                    // work starts, and all further work happens on a copy, so the source object
                    // itself is not altered here.
                    lists.RemoveObject(lines[0]);
                    used.Add(lines[0]);

                    var pline = new SiGeoPolyline((SiGeoPolyline)lines[0]);
                    lines.RemoveAt(0);

                    pline.Purge(tol);

                    // A closed polyline is kept as it is; joining is attempted only on open ones.
                    if (pline.IsClosed)
                    {
                        Add(pline);
                        continue;
                    }

                    // Keeps joining further pieces, with the same tolerance, until JoinSegment
                    // returns false.
                    while (pline.JoinSegment(ref lists, ref used, tol)) { }

                    Add(pline);
                    // Drops every entry that is now in used, so a polyline recorded there during
                    // joining is not started again as a chain of its own.
                    lines.RemoveObjectList(used);
                }

                // Removes from the line candidates anything the polyline pass already recorded in
                // used.
                mixed.RemoveObjectList(used);
                while (mixed.Count > 0)
                {
                    lists.RemoveObject(mixed[0]);
                    var pline = new SiGeoPolyline((SiGeoLine)mixed[0]);
                    var firstOrg = (SiGeoLine)mixed[0];
                    mixed.RemoveAt(0);

                    while (pline.JoinSegment(ref lists, ref used, tol)) { }
                    // A line that joined nothing still has only two vertices and is open, so it
                    // goes to notJoined instead of becoming a one-segment polyline. Its original
                    // is marked used only when the chain is accepted.
                    if (pline.IsClosed || pline.NumVerts > 2)
                    {
                        Add(pline);
                        used.Add(firstOrg);
                    }
                    else
                    {
                        notJoined.Add(firstOrg);
                    }
                    mixed.RemoveObjectList(used);
                }

                arcs.RemoveObjectList(used);
                while (arcs.Count > 0)
                {
                    lists.RemoveObject(arcs[0]);
                    var pline = new SiGeoPolyline((SiGeoArc)arcs[0]);
                    var firstOrg = (SiGeoArc)arcs[0];
                    arcs.RemoveAt(0);

                    while (pline.JoinSegment(ref lists, ref used, tol)) { }
                    // Arcs are accepted by the same rule as lines: the chain must be closed or
                    // have more than two vertices.
                    if (pline.IsClosed || pline.NumVerts > 2)
                    {
                        used.Add(firstOrg);
                        Add(pline);
                    }
                    else
                    {
                        notJoined.Add(firstOrg);
                    }
                    arcs.RemoveObjectList(used);
                }
            }

            // Lines and arcs that were set aside go back into the source list, so the caller still
            // holds them.
            lists.AddRange(notJoined);

            return this.Count;
        }
    }
}
