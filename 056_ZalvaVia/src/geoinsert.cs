/*
 * Models a placed block reference as a block name, an insertion point, one uniform scale factor
 * and a rotation angle in radians, and provides a list type that transforms many such references
 * at once. Each transform moves the insertion point and, where it matters, updates the factor or
 * the rotation. DxfStringList appends the reference's group-code and value lines after those
 * produced by the base class, and writes scale and rotation only when they differ from their
 * neutral values. The list forwards each transform to every element in place and keeps one
 * BlockList, which its clones share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaVia
{
		/// <summary>
		/// ein Geometrie-Objekt ist eine Blockreferenz mit Insertionspunkt, Faktor und Winkel
		/// </summary>
		[Serializable]
		public class SiGeoInsert : SiGeoObject
        {
            string blockname;
		    public string BlockName
		    {
			get { return blockname; }
			set { blockname = value;}
		    }
		    /// <summary>
		    /// The constructors store a copy of the given point, but the setter keeps the passed
		    /// object itself, so a point set through the property is shared with the caller.
		    /// </summary>
		    SiPoint insertionpoint;
		    public SiPoint InsertionPoint
		    {
			get { return insertionpoint; }
			set { insertionpoint = value;}
		    }
			
            /// <summary>
            /// Uniform scale for all axes; 1 means unscaled, and DxfStringList leaves that value
            /// out of the output.
            /// </summary>
            double factor=1;
		    public double Factor
		    {
			get { return factor; }
			set { factor = value;}
		    }
            /// <summary>
            /// Angle in radians; DxfStringList converts it to degrees and omits it when it is 0.
            /// </summary>
            double rotation;
		    public double Rotation
		    {
			get { return rotation; }
			set { rotation = value;}
		    }
            /// <summary>
            /// leerer Konstruktor erzeugt ein neues Insert-Objekt ohne Eigenschaften
            /// </summary>
            public SiGeoInsert()
                : base(ObjType.INSERT)
            {
                blockname = "";
                insertionpoint = new SiPoint();
                factor = 1;
                rotation = 0;
            }

            /// <summary>
            /// Kopierkonstruktor: übernimmt alle Eigenschaften aus gi
            /// </summary>
            /// <param name="gi"></param>
            public SiGeoInsert(SiGeoInsert gi)
                : base(ObjType.INSERT,gi.Layer,gi.Color,gi.ColorAcad, gi.DashStyle, gi.PixelWidth, gi.Id, gi.Z, gi.HighLight  )
            {
                // The base part takes layer, colours, dash style, width, Id, Z and highlight from
                // gi, so the copy also carries the same Id.
                blockname = gi.BlockName;
                // A new SiPoint is made, so moving the copy leaves gi's insertion point where it
                // was.
                insertionpoint = new SiPoint(gi.InsertionPoint);
                factor = gi.Factor;
                rotation = gi.Rotation;
            }
			
            /// <summary>
            /// Builds a reference from a name, a point, a factor and a rotation in radians. pin is
            /// copied, so later changes to it do not move this insert.
            /// </summary>
            public SiGeoInsert(string nam, SiPoint pin, double fact, double rot)
                : base(ObjType.INSERT)
            {
                blockname = nam;
                insertionpoint = new SiPoint(pin);
                factor = fact;
                rotation = rot;
                
            }
			
            /// <summary>
            /// Verschiebung um (dx,dy)
            /// </summary>
            /// <param name="dx"></param>
            /// <param name="dy"></param>
            /// <returns></returns>
            public override SiGeoObject Move(double dx, double dy)
            {
                // Only the insertion point moves, because scale and rotation do not depend on
                // position.
                insertionpoint.Move(dx, dy);
                return this;
            }
            /// <summary>
            /// Verschiebung von Quellpunkt zu Zielpunkt
            /// </summary>
            /// <param name="from"></param>
            /// <param name="to"></param>
            /// <returns></returns>
            public override SiGeoObject Move(SiPoint from, SiPoint to)
            {
                Move(to.X - from.X, to.Y - from.Y);
                return this;
            }
            /// <summary>
            /// Verschiebung polar aus Winkel rad und Distanz dist
            /// </summary>
            /// <param name="rad"></param>
            /// <param name="dist"></param>
            /// <returns></returns>
            public override SiGeoObject Polar(double rad, double dist)
            {
                insertionpoint.Polar(rad, dist);
                return this;
            }
			
            /// <summary>
            /// Drehung um den Punkt prot um den Winkel rad
            /// </summary>
            /// <param name="prot"></param>
            /// <param name="rad"></param>
            /// <returns></returns>
            public override SiGeoObject Rotate(SiPoint prot, double rad)
            {
                insertionpoint.Rotate(prot,rad);
                // Turning about prot moves the insertion point along its arc and also adds rad to
                // the block's own angle through SiAngle.AddAngle, so the block's contents turn
                // with it.
                rotation = SiReferences.SiAngle.AddAngle(rotation,rad);
                return this;
            }
            /// <summary>
            /// Streckung um den Punkt psc um den Streckungsfaktor fact
            /// </summary>
            /// <param name="psc"></param>
            /// <param name="fact"></param>
            /// <returns></returns>
            public override SiGeoObject Scale(SiPoint psc, double fact)
            {
                // The insertion point moves away from psc and the factor compounds, so a factor of
                // 2 scaled by 1.5 becomes 3.
                insertionpoint.Scale(psc, fact);
                factor *= fact;
                return this;
            }
            /// <summary>
            /// Streckung um den Punkt psc um die Streckungsfaktoren xfact und yfact
            /// </summary>
            /// <param name="psc"></param>
            /// <param name="xfact"></param>
            /// <param name="yfact"></param>
            /// <returns></returns>
            public override SiGeoObject Scale(SiPoint psc, double xfact, double yfact)
            {
                insertionpoint.Scale(psc, xfact, yfact);
                factor *= Math.Sqrt((xfact*xfact + yfact*yfact) / 2);
                return this;
            }
            /// <summary>
            /// echte Kopie des Objekts
            /// </summary>
            /// <returns></returns>
            public override SiGeoObject Clone()
            {
                return new SiGeoInsert(this);
            }
            /// <summary>
            /// stellt alle Eigenschaften auf Anfangswerte
            /// </summary>
            /// <returns></returns>
            public SiGeoInsert Clear()
            {
                // The base Clear resets the common properties for the INSERT type first, and the
                // fields here are then set to the same values as in the empty constructor.
                Clear(ObjType.INSERT);
                blockname = "";
                insertionpoint = new SiPoint();
                factor = 1;
                rotation = 0;
               return this;
            }

		   /// <summary>
		   /// The base lines come first, followed by the block-reference marker, the block name and
		   /// the insertion point. With factor 2 and rotation π/2, the output ends with groups 41,
		   /// 42 and 43 each holding 2 and group 50 holding 90.
		   /// </summary>
		   public override List<String> DxfStringList(ref long refwert)
		    {
		    List<String> xx=base.DxfStringList(ref refwert);
			
			// Group 100 with AcDbBlockReference starts the insert-specific data, and group 2 names
			// the block to place.
			xx.Add("100");
			xx.Add("AcDbBlockReference" );
			xx.Add("2");
			xx.Add(blockname );
			xx.Add("10");
			xx.Add(SiReferences.SiBase.DoubleToString(InsertionPoint.X, 12));
			xx.Add("20");
			xx.Add(SiReferences.SiBase.DoubleToString(InsertionPoint.Y, 12));
			// Group 30 is the z of the insertion point; it is always written as the text 0 because
			// only X and Y are kept.
			xx.Add("30");

			xx.Add("0");
			// Groups 41, 42 and 43 are the x, y and z scale and all receive the same factor. When
			// the factor is 1 they are left out, and readers then use their default of 1.
			if(factor!=1)
			  {
				  xx.Add("41");
				  xx.Add(SiReferences.SiBase.DoubleToString(factor, 12));
				  xx.Add("42");
				  xx.Add(SiReferences.SiBase.DoubleToString(factor, 12));
				  xx.Add("43");
				  xx.Add(SiReferences.SiBase.DoubleToString(factor, 12));
			  }
			 // Group 50 carries the rotation in degrees, so the radians kept here are converted
			 // first; nothing is written when the rotation is 0.
			 if(rotation!=0)
			 {
			   xx.Add("50");
			   xx.Add(SiReferences.SiBase.DoubleToString(SiReferences.SiAngle.DegFromRad(Rotation), 12));
			 }
			return xx;
		    }

    }
	
	
 /// <summary>
 /// Eine Liste aus Insert-Objekten
 /// </summary>
        public class SiGeoInsertList : List<SiGeoInsert> 
        {  
	   /// <summary>
	   /// One BlockList per list. Clone hands the same instance to the copy, so both lists refer to
	   /// one BlockList.
	   /// </summary>
	   BlockList blockList=new BlockList();
	   public BlockList BlockList
	   {
		   get { return blockList;}
		   set { blockList=value;}
	   }         
        public SiGeoInsertList() : base() { }
	   
	   /// <summary>
	   /// implizite Umwandlung in eine geiObjectList
	   /// </summary>
	   public SiGeoObjectList AsSiGeoObjectList
	   {
		   get
		   {
			   SiGeoObjectList geol=new SiGeoObjectList();
			   // The inserts are added as they are, so transforming the returned list transforms
			   // these same objects.
			   foreach(SiGeoObject g in this) geol.Add(g);
			   return geol;
		   }
	   }
        /// <summary>
        /// Verschiebung aller Inserts in der Liste um (dx,dy)
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns>die SiGeoInsertList mit verschobenen Objekten</returns>
        public SiGeoInsertList Move(double dx, double dy)
        {
            // Each insert moves only its insertion point, and the list is returned for chaining.
            foreach (SiGeoInsert gt in this) gt.Move(dx, dy);
            return this;
        }
        /// <summary>
        /// Verschiebung aller Inserts in der Liste von from nach to
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns>die SiGeoInsertList mit verschobenen Objekten</returns>
        public SiGeoInsertList Move(SiPoint from, SiPoint to)
        {
            return Move(to.X - from.X, to.Y - from.Y);
        }

        /// <summary>
        /// Verschiebung aller Inserts in der Liste polar um dist in Richtung rad
        /// </summary>
        /// <param name="rad"></param>
        /// <param name="dist"></param>
        /// <returns>die SiGeoInsertList mit verschobenen Objekten</returns>
        public SiGeoInsertList Polar(double rad, double dist)
        {
            // The polar step becomes (dist·cos rad, dist·sin rad), so rad = 0 and dist = 5 shift
            // every insert by (5,0).
            return Move(dist * Math.Cos(rad), dist * Math.Sin(rad));
        }
        /// <summary>
        /// Drehung der SiGeoInsertList um den Punkt p um den Winkel rad
        /// </summary>
        /// <param name="p"></param>
        /// <param name="rad"></param>
        /// <returns>die SiGeoInsertList mit gedrehten Objekten</returns>
        public SiGeoInsertList Rotate(SiPoint p, double rad)
        {
            // All inserts turn about the same p, so each insertion point travels on its arc and
            // each block's own rotation grows by rad.
            foreach (SiGeoInsert gt in this) gt.Rotate(p, rad);
            return this;
        }
        /// <summary>
        /// Streckung der SiGeoInsertList von p aus gesehen um den Faktor factor
        /// </summary>
        /// <param name="p"></param>
        /// <param name="factor"></param>
        /// <returns>die SiGeoInsertList mit verschobenen und gestreckten Objekten</returns>
        public SiGeoInsertList Scale(SiPoint p, double factor)
        {
            foreach (SiGeoInsert gt in this) gt.Scale(p, factor);
            return this;
        }
        /// <summary>
        /// Streckung der SiGeoInsertList ausgehend von p mit den Faktoren xfact und yfact
        /// </summary>
        /// <param name="p"></param>
        /// <param name="xfact"></param>
        /// <param name="yfact"></param>
        /// <returns>die SiGeoInsertList mit verschobenen und gestreckten Objekten</returns>
        public SiGeoInsertList Scale(SiPoint p, double xfact, double yfact)
        {
            foreach (SiGeoInsert gt in this) gt.Scale(p, xfact, yfact);
            return this;
        }
        /// <summary>
        /// Spiegelung der SiGeoInsertList an der Linie die durch p geht und den Winkel rad besitzt
        /// </summary>
        /// <param name="p"></param>
        /// <param name="rad"></param>
        /// <returns></returns>
        public SiGeoInsertList Mirror(SiPoint p, double rad)
        {
            // Calls the Mirror that SiGeoInsert inherits, because SiGeoInsert does not define its
            // own Mirror.
            foreach (SiGeoInsert gt in this) gt.Mirror(p, rad);
            return this;
        }
        /// <summary>
        /// Spiegelung an der Linie durch die Endpunkte p1 und p2
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public SiGeoInsertList Mirror(SiPoint p1, SiPoint p2)
        {
            // The mirror line runs through p1 in the direction of p2 as seen from p1.
            return Mirror(p1, p1.AngleTo(p2));
        }
        /// <summary>
        /// Clone der ganzen Liste
        /// </summary>
        /// <returns></returns>
        public SiGeoInsertList Clone()
        {
            SiGeoInsertList geol = new SiGeoInsertList();
		   // The BlockList reference is shared rather than copied, while each insert below is
		   // rebuilt with the copy constructor.
		   geol.blockList=blockList;
            for (int n = 0; n < this.Count; n++) geol.Add(new SiGeoInsert(this[n]));
            return geol;
        }
    }
}
