/*
 * Models a full circle by its centre and radius, and provides a list of such circles. Transforms
 * act on the centre, and scaling also changes the radius; rotation and mirroring leave the radius
 * as it is. Line intersection moves and turns copies so the line runs along the x axis from the
 * origin, solves a quadratic in x, and maps the accepted roots back; SiGeoArc uses this as the
 * first step of its own line intersection. The list class forwards each operation to every circle.
 */
using System.Collections.Generic;
using System;
using SiReferences;

namespace ZalvaVia
{
/// <summary>
/// Ein geometrisches Objekt vom Typ SiGeoCircle.
/// Ein Kreis mit dem Radius 'radius' und seinem Mittelpunkt 'center'.
/// </summary>
[Serializable()]
public class SiGeoCircle : SiGeoObject
{
    private double radius;
    private SiPoint center = new SiPoint();

    public SiGeoCircle() : base(SiGeoObject.ObjType.CIRCLE)
    {
        center = new SiPoint();
        radius = 0;
    }
    public SiGeoCircle(SiGeoCircle ci) : base(SiGeoObject.ObjType.CIRCLE, ci.Layer, ci.Color, ci.ColorAcad, ci.DashStyle,
                                              ci.PixelWidth, ci.Id, ci.Z, ci.HighLight)
    {
        center = new SiPoint(ci.center);
        radius = ci.radius;
    }
    public SiGeoCircle(SiPoint cen, double r) : base(SiGeoObject.ObjType.CIRCLE)
    {
        center = new SiPoint(cen);
        radius = r;
    }

    /// <summary>Kreismittelpunkt.</summary>
    public SiPoint Center {
        get => center;
        set => center = value;
    }
    /// <summary>Kreisradius.</summary>
    public double Radius {
        get => radius; 
        set => radius = value;
    }

    /// <summary>Umfang des Kreises.</summary>
    public double Length {
        // The circumference is the radius times SiAngle.Rad360, and the setter derives the radius
        // by dividing by the same constant.
        get => radius * SiAngle.Rad360;
        set => radius = value / SiAngle.Rad360;
    }
    public override SiGeoObject Move(double dx, double dy)
    {
        center.Move(dx, dy);
        return this;
    }
    public override SiGeoObject Move(SiPoint from, SiPoint to)
    {
        this.Move(to.X - from.X, to.Y - from.Y);
        return this;
    }
    public override SiGeoObject Polar(double rad, double dist)
    {
        center.Polar(rad, dist);
        return this;
    }
    public override SiGeoObject Rotate(SiPoint p, double rad)
    {
        // Only the centre turns, because a circle has no angle to carry along.
        center.Rotate(p, rad);
        return this;
    }
    public override SiGeoObject Scale(SiPoint p, double factor)
    {
        center.Scale(p, factor);
        radius *= factor;
        return this;
    }
    public override SiGeoObject Scale(SiPoint p, double xfact, double yfact)
    {
        center.Scale(p, xfact, yfact);
        radius *= Math.Sqrt((xfact * xfact + yfact * yfact) / 2);
        return this;
    }
    /// <summary>center = Zentrum des Spiegelns, rad = Winkel der senkrechten am Spiegel. </summary>
    public override SiGeoObject Mirror(SiPoint p, double rad)
    {
        // Mirroring moves only the centre; the radius is unchanged by a reflection.
        center.Mirror(p, rad);
        return this;
    }
    /// <summary>center = Zentrum des Spiegelns, p2 = Punkt der Spiegelachse. </summary>
    public override SiGeoObject Mirror(SiPoint center, SiPoint p2)
    {
        return Mirror(center, center.AngleTo(p2));
    }
    public override SiGeoObject Clone()
    {
        return new SiGeoCircle(this);
    }
    /// <summary> Löschen Objekt </summary>
    public SiGeoCircle Clear()
    {
        Clear(SiGeoObject.ObjType.CIRCLE);
        center.Clear();
        radius = 0.0D;
        return this;
    }
    public override List<string> DxfStringList(ref long refwert)
    {
        // Writes the same circle subclass entries as SiGeoArc (centre with z fixed at 0, and
        // radius), without the arc angles.
        List<string> data = base.DxfStringList(ref refwert);
        data.Add("100");
        data.Add("AcDbCircle");
        data.Add("10");
        data.Add(SiBase.DoubleToString(center.X, 12));
        data.Add("20");
        data.Add(SiBase.DoubleToString(center.Y, 12));
        data.Add("30");
        data.Add("0");
        data.Add("40");
        data.Add(SiBase.DoubleToString(radius, 12));
        return data;
    }
    public override void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
    {
        pmin = new SiPoint();
        pmax = new SiPoint();
        // The box is centre ± radius on both axes.
        pmin.X = center.X - radius;
        pmin.Y = center.Y - radius;
        pmax.X = center.X + radius;
        pmax.Y = center.Y + radius;
    }
    /// <summary>Der Punkt am Kreis im Abstand 'dist' im Uhrzeigersinn vom x-Achsenschnitt des Zentrums des 
    /// Kreises.</summary>
    public SiPoint PointAtDistance(double dist)
    {
        SiPoint p = new SiPoint(double.NaN, double.NaN);
        // The distance wraps around the circumference: negative values have whole lengths added
        // until they are non-negative, and values beyond one length keep only their fractional
        // part; for example radius 1 and dist −π give π, which is the point at angle π.
        double length = radius * 2 * Math.PI;
        while (dist < 0 && length > 0)
            dist = length + dist;
        if (dist > length)
            dist = (dist /length - (int) (dist/length)) * length;
        p = center.Clone();
        return p.Polar(dist / length * 2 * Math.PI, radius);
    }
    /// <summary> Ein Liste mit zwei SiSegment für den Kreis. </summary>
    public List<SiSegment> SegmentList()
    {
        // Splits the circle at centre ± radius on the x axis into two half circles, each with
        // bulge 1, since tan(sweep/4) = 1 for a sweep of 180°, running from right to left and
        // back.
        List<SiSegment> ret = new List<SiSegment>();
        SiPoint p1 = center.Clone();
        SiPoint p2 = center.Clone();
        p1.Move(radius, 0);
        p2.Move(-radius, 0);
        ret.Add(new SiSegment(p1, 1, p2));
        ret.Add(new SiSegment(p2, 1, p1));
        return ret;
    }

    /// <summary>Schnitt zwischen Linie und Kreis </summary>
    public int IntersectWithLine(SiGeoLine lineIn, SiGeoObject.ConstIntersect extend, ref SiPoint pointRet1, ref SiPoint pointRet2)
    {
        // lineIn wird nachher nicht geändert, es muss eine Kopie sein, um neueVertices-Verwaltung zu trennen 
        SiGeoCircle circleM = new SiGeoCircle(this);    // circle soll um den Mittelpunkt im Punkt[0,0]
                                                        //   verschoben sein, das erhöht die Genauigkeit
                                                        //   der weiterer Berechnungen.
        //line liegt erstmal nicht auf der X-Achse.
        SiGeoLine lineX = new SiGeoLine(lineIn);   // line soll auf die X-Achse um line.P1 gedreht sein.
        // lineX and circleM are moved so that line P1 is the origin and turned so that P2 lies on
        // the positive x axis; lineIn itself stays unchanged.
        SiPoint zero = new SiPoint(0, 0);
        double angle = -lineIn.P1.AngleTo(lineIn.P2);
        lineX.Move(lineIn.P1, zero).Rotate(zero, angle);
        circleM.Move(lineIn.P1, zero).Rotate(zero, angle);
        //  - line im Punkt[0,0] ist nun auf der X-Achse.
        SiPoint pRet1 = new SiPoint();
        SiPoint pRet2 = new SiPoint();
        // für lineX(y = 0) und circleM(center = circleM.center):
        // (y_1 - dy)^2 + (x_1 - dx)^2 =  r^2 
        // für y_1 = 0 ist x_1^2 - 2*x_1*cx + cx^2 + cy^2 - r^2 = 0
        double b = -2 * circleM.Center.X;
        double c = circleM.Center.X * circleM.Center.X + circleM.Center.Y * circleM.Center.Y
                    - circleM.Radius * circleM.Radius;
        double test = b * b - 4 * c;
        //   x_02, 1 = (-b +/- sqtr(b^2 - 4 * c)) / 2
        if (SiBase.IsEqual(test, 0, SiBase.MPrec/10))     // one intersect
        {
            pRet1 = new SiPoint(circleM.Center.X, 0);
            
            // The touch point counts if the line may be extended or if it lies between the line
            // ends on the x axis within MPrec; the point is mapped back by −angle and the move to
            // lineIn.P1.
            if (extend == SiGeoObject.ConstIntersect.ExtendArg || extend == SiGeoObject.ConstIntersect.ExtendBoth ||
                 SiBase.Between(lineX.P1.X, pRet1.X, lineX.P2.X, SiBase.MPrec))  // circel kann nie ExtendThis sein.
            {
            pRet1.Rotate(zero, -angle);
            pRet1.Move(zero, lineIn.P1);
                pointRet1 = new SiPoint(pRet1);
                return 1;
            }
            // Berührpunkt nicht auf der Linie
            return 0;
         }   
        if (test < 0)       // kein Schnittpunkt
            return 0;
        // test > 0  => two points intersect
        test = Math.Sqrt(test);
        pRet1.X = (-b + test) / 2;
        pRet1.Y = 0;
        pRet2.X = (-b - test) / 2;
        pRet2.Y = 0;

        // anz uses bit 1 for the first root and bit 2 for the second; each accepted root is turned
        // back by −angle and moved back to lineIn.P1.
        int anz = 0;
        if (extend == SiGeoObject.ConstIntersect.ExtendArg || extend == SiGeoObject.ConstIntersect.ExtendBoth ||
                 SiBase.Between(lineX.P1.X, pRet1.X, lineX.P2.X, SiBase.MPrec))  
        {
            pRet1.Rotate(zero, -angle);
            pRet1.Move(zero, lineIn.P1);
            anz++;
        }
        if (extend == SiGeoObject.ConstIntersect.ExtendArg || extend == SiGeoObject.ConstIntersect.ExtendBoth || 
                SiBase.Between(lineX.P1.X, pRet2.X, lineX.P2.X, SiBase.MPrec))  
        {
            pRet2.Rotate(zero, -angle);
            pRet2.Move(zero, lineIn.P1);
            anz += 2;
        }

        // Values 1 and 3 return the roots in order, and value 2 moves the only valid second root
        // into pointRet1; pointRet2 is written only when two points are returned.
        if (anz == 0)
            return 0;
        if (anz == 1)
        {
            pointRet1 = new SiPoint(pRet1);
            return 1;
        }
        if (anz == 3)
        {
            pointRet1 = new SiPoint(pRet1);
            pointRet2 = new SiPoint(pRet2);
            return 2;
        }
        // (anz == 2)
        pointRet1 = new SiPoint(pRet2);
        return 1;
    }
}
/// <summary>Eine Liste vom Typ SiGeoCircle.</summary>
public class SiGeoCircleList : List<SiGeoCircle>
{
    /// <summary>SiCircleList als SiGeoObjectList.</summary>
    public SiGeoObjectList AsSiGeoObjectList
    {
        get
        {
            // The new list holds the same circle objects, not copies.
            SiGeoObjectList ret = new SiGeoObjectList();
            foreach (SiGeoObject obj in this)
            {
                ret.Add(obj);
            }
            return ret;
        }
    }
    /// <summary>Alle SiGeoCircle in SiCircleList um (dx,dy) verschieben.</summary>
    public SiGeoCircleList Move(double dx, double dy)
    {
        foreach (SiGeoCircle aS in this)
            aS.Move(dx, dy);
        return this;
    }

    /// <summary>Alle SiGeoCircle in SiCircleList um (to.X - from.X, to.Y - from.Y) verschieben.</summary>
    public SiGeoCircleList Move(SiPoint from, SiPoint to)
    {
        return Move(to.X - from.X, to.Y - from.Y);
    }

    /// <summary>Alle SiGeoCircle in SiCircleList im Winkel 'rad' im Abstand
    /// 'dist' vom Punkt (0,0) verschieben.</summary>
    public SiGeoCircleList Polar(double rad, double dist)
    {
        // Moves by dist·cos(rad), dist·sin(rad); for example rad 0 and dist 2 shift every circle
        // by (2, 0).
        return Move(dist * Math.Cos(rad), dist * Math.Sin(rad));
    }

    /// <summary>Alle SiGeoCircle in SiCircleList um 'p' um Winkel 'rad' drehen (im 
    /// Uhrzeigersinn von der x-Achse angegeben).</summary>
    public SiGeoCircleList Rotate(SiPoint p, double rad)
    {
        foreach (SiGeoCircle aS in this)
            aS.Rotate(p, rad);
        return this;
    }

    /// <summary>Alle SiGeoCircle in SiCircleList vom Mittelpunkt 'p' um 'factor' skalieren.</summary>
    public SiGeoCircleList Scale(SiPoint p, double factor)
    {
        foreach (SiGeoCircle aS in this)
            aS.Scale(p, factor);
        return this;
    }

    /// <summary>Alle SiGeoCircle in SiCircleList vom Mittelpunkt 'p' um den Faktor 'xfact' und 'yfact' 
    /// skalieren.</summary>
    public SiGeoCircleList Scale(SiPoint p, double xfact, double yfact)
    {
        foreach (SiGeoCircle aS in this)
            aS.Scale(p, xfact, yfact);
        return this;
    }

    /// <summary>Spiegelt alle SiGeoCircle in SiCircleList gegeben eine Linie durch den Punkt 'p' 
    /// mit dem Winkel 'rads' (gemessen im Uhrzeigersinn von der 
    ///  x-Achse).</summary>
    public SiGeoCircleList Mirror(SiPoint p, double rad)
    {
        foreach (SiGeoCircle aS in this)
            aS.Mirror(p, rad);
        return this;
    }
    /// <summary>Spiegelt alle SiGeoCircle in SiCircleList gegeben eine Linie durch 'center' und
    /// 'p2'.</summary>
    public SiGeoCircleList Mirror(SiPoint center, SiPoint p2)
    {
    return Mirror(center, center.AngleTo(p2));
    }

    /// <summary>Generiert eine neue SiCircleList von Kopien aller Elementen
    /// der gegegeben SiCircleList.</summary>
    public SiGeoCircleList Clone()
    {
        // Each circle goes through the copy constructor, so the new list shares no circle objects
        // with this one.
        SiGeoCircleList ret = new SiGeoCircleList();
        for (int i = 0; i < this.Count; i++)
            ret.Add(new SiGeoCircle(this[i]));
        return ret;
    }
    /// <summary>Minimaler und maximaler Punkt aller Elemente der SiGeoCircleList.</summary>
    public void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
    {
        // An empty list gives two fresh default points; otherwise the first circle's box seeds the
        // bounds, and every circle, the first again included, widens them.
        pmin = new SiPoint();
        pmax = new SiPoint();
        if (Count == 0)
            return;

        this[0].MinMaxPoint(out pmin, out pmax);

        foreach (var o in this)
        {
            o.MinMaxPoint(out SiPoint pMin, out SiPoint pMax);
            pmin.X = Math.Min(pmin.X, pMin.X);
            pmin.Y = Math.Min(pmin.Y, pMin.Y);
            pmax.X = Math.Max(pmax.X, pMax.X);
            pmax.Y = Math.Max(pmax.Y, pMax.Y);
        }
    }
}
}
