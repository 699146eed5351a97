/*
 * A list of SiPoint that applies the point transforms to every element in place, and also finds
 * bounds, removes near-duplicates and looks up the nearest point. The elements are shared
 * references, so transforming the list also changes points that other code holds. Clone gives
 * independent copies.
 */
using System;
using System.Collections.Generic;

namespace ZalvaVia
{
    public class SiPointList : List<SiPoint>
    {
        #region public methods : Move, Rotate, Mirror
        /// <summary>
        /// This overload returns the list instead of void, so adds can be chained.
        /// </summary>
        public SiPointList Add(double x, double y)
        {
            Add(new SiPoint(x, y));
            return this;
        }

        public SiPointList Move(double dx, double dy)
        {
            foreach (SiPoint p in this) { p.Move(dx, dy); }
            return this;
        }
        public SiPointList Move(SiPoint from, SiPoint to)
        {
            double dx = to.X - from.X, dy = to.Y - from.Y;
            return Move(dx, dy);
        }
        public SiPointList Polar(double rad, double dist)
        {
            return Move(dist * Math.Cos(rad), dist * Math.Sin(rad));
        }
        public SiPointList Rotate(SiPoint p, double rad)
        {
            foreach (SiPoint sipt in this) { sipt.Rotate(p, rad); }
            return this;
        }
        public SiPointList Scale(SiPoint p, double factor)
        {
            foreach (SiPoint sipt in this) { sipt.Scale(p, factor); }
            return this;
        }
        public SiPointList Mirror(SiPoint p, double rad)
        {
            foreach (SiPoint p1 in this) p1.Mirror(p, rad);
            return this;
        }
        public SiPointList Mirror(SiPoint p1, SiPoint p2)
        {
            return Mirror(p1, p1.AngleTo(p2));
        }

        /// <summary>
        /// An empty list returns (1e100, 1e100). Each point pulls the running minimum down through
        /// SiPoint.Min, which writes its result into pMin itself; PMax works the same way from
        /// (-1e100, -1e100).
        /// </summary>
        public SiPoint PMin()
        {
            SiPoint pMin = new SiPoint(1e100, 1e100);

            foreach (SiPoint p in this) { pMin.Min(p, pMin); }

            return pMin;
        }

        public SiPoint PMax()
        {
            SiPoint pMax = new SiPoint(-1e100, -1e100);

            foreach (SiPoint p in this) { pMax.Max(p, pMax); }

            return pMax;
        }

        /// <summary>
        /// Removes every point that lies within tol of any earlier point, not only of its
        /// neighbour, and keeps the first one of each cluster. Walking backwards keeps the indices
        /// still to be checked valid after RemoveAt. For example, with (0,0), (5,0), (0,0.0001) and
        /// tol 0.001, the third point is removed.
        /// </summary>
        public void Purge(double tol)
        {
            for (int j = Count - 1; j >= 1; j--)
            {
                for (int i = j - 1; i >= 0; i--)
                {
                    if (this[j].DistanceTo(this[i]) < tol)
                    {
                        RemoveAt(j);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 for an empty list. Because the comparison is a strict less-than, the first of
        /// several equally near points wins.
        /// </summary>
        public int NearestPointIx(SiPoint p)
        {
            double dist = double.MaxValue;
            int nearestIx = -1;
            for (int i = 0; i < Count; i++)
            {
                double l = p.DistanceTo(this[i]);
                if (l < dist)
                {
                    dist = l; nearestIx = i;
                }
            }
            return nearestIx;
        }

        public SiPointList Clone()
        {
            SiPointList cloned = new SiPointList();
            for (int i = 0; i < Count; i++)
            {
                cloned.Add(new SiPoint(this[i]));
            }
            return cloned;
        }
        #endregion
    }
}
