/*
 * Represents a straight 3D segment, built either from two points or by lifting a 2D line to its Z
 * elevation. Moves and axis rotations change both ends in place and return the line for chaining.
 * DistanceToPoint measures to the infinite line through the ends with a cross product.
 * NearestPoint projects onto that line with a dot product, then compares the foot with the two end
 * points.
 */
using System;
using System.Drawing;

namespace ZalvaVia
{
    [Serializable]
    public class SiGeoLine3d : SiGeoObject
    {
        private SiPoint3d p1;
        private SiPoint3d p2;
        
        /// <summary>
        /// Empty SiGeoLine3d: P1 and P2 are initialised to 0,0
        /// </summary>
        public SiGeoLine3d() : base(ObjType.LINE3D)
        {
            p1 = new SiPoint3d();
            p2 = new SiPoint3d();
        }

        /// <summary>
        /// SiGeoLine3d is cloned from li.
        /// </summary>
        /// <param name="li"></param>
        public SiGeoLine3d(SiGeoLine3d li)
            : base(ObjType.LINE3D, li.Layer, li.Color, li.ColorAcad, li.DashStyle, li.PixelWidth, li.Id, li.Z, li.HighLight)
        {
            p1 = new SiPoint3d(li.P1);
            p2 = new SiPoint3d(li.P2);
        }

        public SiGeoLine3d(SiGeoLine li)
            : base(ObjType.LINE3D, li.Layer, li.Color, li.ColorAcad, li.DashStyle, li.PixelWidth, li.Id, li.Z, li.HighLight)
        {
            // Both ends take the 2D line's single Z, so the result lies level at that height.
            p1 = new SiPoint3d(new SiPoint3d(li.P1.X, li.P1.Y, li.Z));
            p2 = new SiPoint3d(new SiPoint3d(li.P2.X, li.P2.Y, li.Z));
        }

        /// <summary>
        /// SiGeoLine3d with p1, p2 are cloned from pi1, pi2.
        /// </summary>
        /// <param name="pi1"></param>
        /// <param name="pi2"></param>
        public SiGeoLine3d(SiPoint3d pi1, SiPoint3d pi2)
            : base(ObjType.LINE3D)
        {
            p1 = new SiPoint3d(pi1);
            p2 = new SiPoint3d(pi2);
        }

        /// <summary>
        /// Get/Set startpoint of line.
        /// </summary>
        public SiPoint3d P1
        {
            get { return p1; }
            set { p1 = value; }
        }

        /// <summary>
        /// Get/set endpoint of line.
        /// </summary>
        public SiPoint3d P2
        {
            get { return p2; }
            set { p2 = value; }
        }

        /// <summary>
        /// Get length, used for dimensioning.
        /// </summary>
        public double Length
        {
            get { return p1.DistanceTo(p2); }
        }
        public SiGeoObject Move(double dx, double dy, double dz)
        {
            p1.Move(dx, dy, dz);
            p2.Move(dx, dy, dz);
            return this;
        }

        public SiGeoObject RotateX(SiPoint3d p, double rad)
        {
            p1.RotateX(p, rad);            
            p2.RotateX(p, rad);
            return this;
        }

        public SiGeoObject RotateY(SiPoint3d p, double rad)
        {
            p1.RotateY(p, rad);
            p2.RotateY(p, rad);
            return this;
        }

        public SiGeoObject RotateZ(SiPoint3d p, double rad)
        {
            p1.RotateZ(p, rad);
            p2.RotateZ(p, rad);
            return this;
        }

        /// <summary>
        /// Computes |AP × AB| / |AB|, the distance to the infinite line rather than the segment.
        /// For ends (0,0,0) and (10,0,0) and p = (20,3,0), the result is 3, though the nearest end
        /// is farther away. With coincident ends the divisor is 0, and the double division gives
        /// NaN or infinity.
        /// </summary>
        public double DistanceToPoint(SiPoint3d p)
        {
            SiPoint3d pa = new SiPoint3d(p.X-p1.X, p.Y-p1.Y, p.Z-p1.Z);
            SiPoint3d pb = new SiPoint3d(p2.X-p1.X, p2.Y-p1.Y, p2.Z-p1.Z);
            SiPoint3d paxb = Kreuz(pa, pb);
            return Betrag(Kreuz(pa, pb)) / Betrag(pb);
        }

        /// <summary>
        /// Returns the cross product; the parameters hide the fields p1 and p2.
        /// </summary>
        public SiPoint3d Kreuz(SiPoint3d p1, SiPoint3d p2)
        {
            return new SiPoint3d( p1.Y*p2.Z-p1.Z*p2.Y,
                                p1.Z*p2.X-p1.X*p2.Z,
                                p1.X*p2.Y-p1.Y*p2.X);
        }

        public double Betrag(SiPoint3d p)
        {
            return Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z);
        }

        /// <summary>
        /// Returns the component-wise products, not a scalar; NearestPoint sums X, Y and Z to get
        /// the dot product.
        /// </summary>
        public SiPoint3d Skalarprodukt(SiPoint3d p1, SiPoint3d p2)
        {
            return new SiPoint3d(p1.X*p2.X, p1.Y*p2.Y, p1.Z*p2.Z);
        }

        /// <summary>
        /// t is the projection of AP onto AB as a fraction of the length. For ends (0,0,0)-(10,0,0)
        /// and pFrom (4,3,0), t = 40/100 = 0.4 and the foot is (4,0,0) at distance 3. That beats 5
        /// to p1 and about 6.7 to p2, so the foot and 3 are returned.
        /// </summary>
        public double NearestPoint(SiPoint3d pFrom, ref SiPoint3d pNearest)
        {
            // Vektor Ap
            SiPoint3d pa = new SiPoint3d(pFrom.X-p1.X, pFrom.Y - p1.Y, pFrom.Z - p1.Z);
            // Vektor AB
            SiPoint3d pb = new SiPoint3d(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            // pa SkalarProdukt pb
            SiPoint3d spab = Skalarprodukt(pa, pb);
            // Parameter
            double t = (spab.X + spab.Y + spab.Z) / (Length * Length);
            t = Math.Max(0.0, Math.Min(1.0, t));
            // Lotfußpunkt = Anfangspunkt + Betrag(pb) * Parameter
            SiPoint3d pLot = new SiPoint3d(p1.X + t * (p2.X - p1.X), p1.Y + t*(p2.Y-p1.Y), p1.Z + t*(p2.Z-p1.Z));
            double dLot = pLot.DistanceTo(pFrom);       // Distance pLot - pFrom
            double d1 = pFrom.DistanceTo(p1);           // Distance p1 - pFrom
            double d2 = pFrom.DistanceTo(p2);           // Distance p2 - pFrom
            // The foot wins only when strictly closer than both ends. Otherwise the closer end
            // wins, and equal end distances pick p2.
            if (dLot < d1 && dLot < d2)
            {
                pNearest = pLot;
                return dLot;
            }
            else if (d1 < d2)
            {
                // pNearest then refers to the line's own end point object, not a copy, so changing
                // it moves the line.
                pNearest = p1;
                return d1;
            }
            else
            {
                pNearest = p2;
                return d2;
            }
        }
    }
}
