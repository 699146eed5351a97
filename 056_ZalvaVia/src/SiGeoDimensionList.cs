/*
 * Holds dimensions and applies each transform to every member in place, returning the list for
 * chaining. AsSiGeoObjectList hands back a new list of the same dimension objects, not copies, and
 * MinMaxPoint uses it for the overall extents. Clone, by contrast, builds new dimensions through
 * the copy constructor.
 */
using System.Collections.Generic;

namespace ZalvaVia
{
    public class SiGeoDimensionList : List<SiGeoDimension>
    {
        public SiGeoDimensionList()
        { }
        public SiGeoObjectList AsSiGeoObjectList
        {
            get
            {
                SiGeoObjectList objl = new SiGeoObjectList();
                foreach (SiGeoObject o in this)
                {
                    objl.Add(o);
                }
                return objl;
            }
        }

        #region Geometric transformations
        public SiGeoDimensionList Move(double dx, double dy)
        {
            foreach (SiGeoDimension o in this)
            {
                o.Move(dx, dy);
            }
            return this;
        }

        public SiGeoDimensionList Move(SiPoint from, SiPoint to)
        {
            return Move(to.X - from.X, to.Y - from.Y);
        }

        /// <summary>
        /// The polar step becomes a plain offset passed to Move: angle 0 with distance 5 moves
        /// every dimension by (5, 0).
        /// </summary>
        public SiGeoDimensionList Polar(double rad, double dist)
        {
            double dx = dist * System.Math.Cos(rad);
            double dy = dist * System.Math.Sin(rad);
            return Move(dx, dy);
        }

        public SiGeoDimensionList Rotate(SiPoint p, double rad)
        {
            foreach (SiGeoDimension o in this)
            {
                o.Rotate(p, rad);
            }
            return this;
        }

        public SiGeoDimensionList Scale(SiPoint p, double factor)
        {
            foreach (SiGeoDimension o in this)
            {
                o.Scale(p, factor);
            }
            return this;
        }

        public SiGeoDimensionList Scale(SiPoint p, double xfact, double yfact)
        {
            foreach (SiGeoDimension o in this)
            {
                o.Scale(p, xfact, yfact);
            }
            return this;
        }

        public SiGeoDimensionList Mirror(SiPoint p, double rad)
        {
            foreach (SiGeoDimension o in this)
            {

                o.Mirror(p, rad);
            }
            return this;
        }

        public SiGeoDimensionList Mirror(SiPoint p1, SiPoint p2)
        {
            // The mirror axis is the line through p1 and p2, passed on as a point and its angle.
            return Mirror(p1, p1.AngleTo(p2));
        }

        public SiGeoDimensionList Clone()
        {
            SiGeoDimensionList o = new SiGeoDimensionList();
            for (int i = 0; i < this.Count; i++)
            {
                o.Add(new SiGeoDimension(this[i]));
            }
            return o;
        }

        public void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
        {
            this.AsSiGeoObjectList.MinMaxPoint(out pmin, out pmax);
        }

        /// <summary>
        /// Set color to all ObjList objects.
        /// </summary>
        /// <param name="col"></param>
        public void SetColor(System.Drawing.Color col)
        {
            // Only each dimension's own Color changes; its line, text and arrow keep theirs,
            // whereas SiGeoDimension.SetColor colours those parts.
            foreach (SiGeoDimension o in this)
            {
                o.Color = col;
            }
        }

        /// <summary>
        /// Set Layer property to all members.
        /// </summary>
        /// <param name="layer"></param>
        public void SetLayer(string layer)
        {
            // Only each dimension's own Layer changes; Explode later hands that layer to the
            // SetLayer of the exploded list.
            foreach (SiGeoDimension o in this)
            {
                o.Layer = layer;
            }
        }
        #endregion
    }
}
