/*
 * A list of drawable points with in-place bulk transforms and a deep Clone that keeps each point's
 * attributes through the copy constructor. It also gives an axis-aligned bounding box and a view
 * of the points as a general object list.
 */
using System;
using System.Collections.Generic;

namespace ZalvaVia
{
    public class SiGeoPointList : List<SiGeoPoint>
    {
        /// <summary>
        /// The object list holds the same point instances rather than copies.
        /// </summary>
        public SiGeoObjectList AsSiGeoObjectList
        {
            get
            {
                var objList = new SiGeoObjectList();
                foreach (SiGeoObject pObj in this)
                {
                    objList.Add(pObj);
                }
                return objList;
            }
        }

        #region public methods : Move, Rotate, Mirror

        public SiGeoPointList Move(double dx, double dy)
        {
            foreach (SiGeoPoint p in this) { p.Move(dx, dy); }
            return this;
        }
        /// <summary>
        /// Points added this way get default base attributes, because they come from the coordinate
        /// constructor.
        /// </summary>
        public SiGeoPointList Add(double x, double y)
        {
            Add(new SiGeoPoint(x, y));
            return this;
        }
        /// <summary>
        /// The offset is to minus from; note that from is a plain SiPoint while to is a SiGeoPoint.
        /// </summary>
        public SiGeoPointList Move(SiPoint from, SiGeoPoint to)
        {
            return Move(to.X - from.X, to.Y - from.Y);
        }
        public SiGeoPointList Polar(double rad, double dist)
        {
            return Move(dist * Math.Cos(rad), dist * Math.Sin(rad));
        }
        public SiGeoPointList Rotate(SiPoint p, double rad)
        {
            foreach (SiGeoPoint sipt in this) { sipt.Rotate(p, rad); }
            return this;
        }
        public SiGeoPointList Scale(SiPoint p, double factor)
        {
            foreach (SiGeoPoint sipt in this) { sipt.Scale(p, factor); }
            return this;
        }
        public SiGeoPointList Scale(SiPoint p, double xfact, double yfact)
        {
            foreach (SiGeoPoint sipt in this) { sipt.Scale(p, xfact, yfact); }
            return this;
        }
        public SiGeoPointList Mirror(SiPoint p, double rad)
        {
            foreach (SiGeoPoint p1 in this) p1.Mirror(p, rad);
            return this;
        }
        public SiGeoPointList Mirror(SiPoint p1, SiPoint p2)
        {
            return Mirror(p1, p1.AngleTo(p2));
        }

        public SiGeoPointList Clone()
        {
            SiGeoPointList cloned = new SiGeoPointList();
            for (int i = 0; i < Count; i++)
            {
                cloned.Add(new SiGeoPoint(this[i]));
            }
            return cloned;
        }

        /// <summary>
        /// For an empty list both corners are the origin. Otherwise the box starts at the first
        /// point; for example, points (2,5) and (-1,3) give pmin (-1,3) and pmax (2,5).
        /// </summary>
        public void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
        {
            pmin = new SiPoint();
            pmax = new SiPoint();
            if (Count == 0) { return; }
            pmin = new SiPoint(this[0].X, this[0].Y);
            pmax = new SiPoint(this[0].X, this[0].Y);
            foreach (SiGeoPoint pt in this)
            {
                pmin.X = Math.Min(pmin.X, pt.X);
                pmin.Y = Math.Min(pmin.Y, pt.Y);
                pmax.X = Math.Max(pmax.X, pt.X);
                pmax.Y = Math.Max(pmax.Y, pt.Y);
            }
        }

        #endregion

    }
}
