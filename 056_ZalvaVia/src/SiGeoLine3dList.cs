/*
 * Holds 3D lines and applies each move or axis rotation to every member in place, returning the
 * list for chaining. AsSiGeoObjectList wraps the same line objects in a new list. Clone builds new
 * lines through the copy constructor, so the copies move independently.
 */
using System.Collections.Generic;

namespace ZalvaVia
{
    public class SiGeoLine3dList : List<SiGeoLine3d>
    {
        public SiGeoLine3dList()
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
        public SiGeoLine3dList Move(double dx, double dy, double dz)
        {
            foreach (SiGeoLine3d o in this)
            {
                o.Move(dx, dy, dz);
            }
            return this;
        }

        /// <summary>
        /// Every member turns about the same pivot p, so the lines keep their layout relative to
        /// each other.
        /// </summary>
        public SiGeoLine3dList RotateX(SiPoint3d p, double rad)
        {
            foreach (SiGeoLine3d o in this)
            {
                o.RotateX(p, rad);
            }
            return this;
        }

        public SiGeoLine3dList RotateY(SiPoint3d p, double rad)
        {
            foreach (SiGeoLine3d o in this)
            {
                o.RotateY(p, rad);
            }
            return this;
        }

        public SiGeoLine3dList RotateZ(SiPoint3d p, double rad)
        {
            foreach (SiGeoLine3d o in this)
            {
                o.RotateZ(p, rad);
            }
            return this;
        }

        public SiGeoLine3dList Clone()
        {
            SiGeoLine3dList o = new SiGeoLine3dList();
            for (int i = 0; i < this.Count; i++)
            {
                o.Add(new SiGeoLine3d(this[i]));
            }
            return o;
        }
        #endregion
    }
}
