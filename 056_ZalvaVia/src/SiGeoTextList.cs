/*
 * Keeps a list of text labels and applies each geometric transform to every element in place,
 * returning the same list so calls can be chained. The point-pair and polar variants only work out
 * a displacement or an angle and hand it to the basic Move or Mirror, which then loop over the
 * elements. Clone is the one member that yields independent objects. AsSiGeoObjectList only
 * regroups the existing elements under the general object list type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SiReferences;

namespace ZalvaVia
{
/// <summary>
/// Eine Liste aus Geotext-Objekten
/// </summary>
    public class SiGeoTextList: List<SiGeoText>
    {
        public SiGeoTextList(): base() {}
        /// <summary>
        /// implizite Umwandlung in eine geiObjectList
        /// </summary>
        public SiGeoObjectList AsSiGeoObjectList
        {
            get
            {
                // No new SiGeoText is made here, unlike in Clone; each element is added to the
                // general list as it stands.
                SiGeoObjectList geol=new SiGeoObjectList();
                foreach (SiGeoObject g in this) geol.Add(g);
                return geol;
            }
        }
        /// <summary>
        /// Verschiebung aller Texte in der Liste um (dx,dy)
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns>die SiGeoTextList mit verschobenen Objekten</returns>
        public SiGeoTextList Move(double dx, double dy)
        {
            foreach (SiGeoText gt in this) gt.Move(dx,dy);
            return this;
        }
        /// <summary>
        /// Verschiebung aller Texte in der Liste von from nach to
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns>die SiGeoTextList mit verschobenen Objekten</returns>
        public SiGeoTextList Move(SiPoint from, SiPoint to)
        {
            // The displacement is to minus from, so for from (1,2) and to (4,6) every text moves
            // by (3,4).
            return Move(to.X-from.X, to.Y-from.Y);
        }

        /// <summary>
        /// Verschiebung aller Texte in der Liste mit polar (von pcen) um dist in Richtung rad
        /// </summary>
        /// <param name="rad"></param>
        /// <param name="dist"></param>
        /// <returns>die SiGeoTextList mit verschobenen Objekten</returns>
        public SiGeoTextList Polar(double rad, double dist)
        {
            // Turns the polar step into Cartesian components with rad in radians from the x axis,
            // so rad = π/2 and dist = 3 move every text by about (0,3).
            return Move(dist*Math.Cos(rad),dist*Math.Sin(rad));
        }
        /// <summary>
        /// Drehung der SiGeoTextList um den Punkt p um den Winkel rad
        /// </summary>
        /// <param name="p"></param>
        /// <param name="rad"></param>
        /// <returns>die SiGeoTextList mit verschobenen Objekten</returns>
        public SiGeoTextList Rotate(SiPoint p, double rad)
        {
            // Every text turns about the same point p rather than about its own position, so the
            // texts keep their layout relative to each other.
            foreach (SiGeoText gt in this) gt.Rotate(p,rad);
            return this;
        }
        /// <summary>
        /// Streckung der SiGeoTextList von pcen aus gesehen um den Faktor Factor
        /// </summary>
        /// <param name="p"></param>
        /// <param name="factor"></param>
        /// <returns>die SiGeoTextList mit verschobenen und gestreckten Objekten</returns>
        public SiGeoTextList Scale(SiPoint p, double factor)
        {
            foreach (SiGeoText gt in this) gt.Scale(p,factor);
            return this;
        }
        /// <summary>
        /// Streckung der SiGeoTextList ausgehend von pcen mit den Faktoren xfact und yfact
        /// </summary>
        /// <param name="p"></param>
        /// <param name="xfact"></param>
        /// <param name="yfact"></param>
        /// <returns>die SiGeoTextList mit verschobenen und gestreckten Objekten</returns>
        public SiGeoTextList Scale(SiPoint p, double xfact, double yfact)
        {
            foreach (SiGeoText gt in this) gt.Scale(p,xfact,yfact);
            return this;
        }
        /// <summary>
        /// Spiegelung der SiGeoTextList an der Linie die durch pcen geht und den Winkel ang besitzt
        /// </summary>
        /// <param name="p"></param>
        /// <param name="rad"></param>
        /// <returns></returns>
        public SiGeoTextList Mirror(SiPoint p, double rad)
        {
            foreach (SiGeoText gt in this) gt.Mirror(p,rad);
            return this;
        }
        /// <summary>
        /// Spiegelung an der Linie durch die Endpunkte p1 und p2
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public SiGeoTextList Mirror(SiPoint p1, SiPoint p2)
        {
            // The mirror line passes through p1 in the direction from p1 to p2 as given by
            // AngleTo, so p2 only sets that direction.
            return Mirror(p1, p1.AngleTo(p2));
        }
        /// <summary>
        /// Clone der ganzen Liste
        /// </summary>
        /// <returns></returns>
        public SiGeoTextList Clone()
        {
            SiGeoTextList geol= new SiGeoTextList();
            // Each element is rebuilt with the SiGeoText copy constructor, so the clone can be
            // transformed without changing this list.
            for(int n=0; n<this.Count; n++) geol.Add(new SiGeoText(this[n]));
            return geol;
        }
    }
}
