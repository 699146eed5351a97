/*
 * Models a circular arc by its centre, radius and start and end angles, and provides a list of
 * such arcs. The constructors derive these four values from a bulge or from three points. Every
 * transform moves or turns only the centre and shifts the angles, while mirroring rebuilds the arc
 * from its mirrored end points. Points, directions and the length along the arc come from the
 * start angle plus a share of SweepAngle. Line intersection first reuses SiGeoCircle, and arc
 * intersection places both arcs on the x axis; both then keep only the candidates that lie on the
 * parts that must not be extended. The list class applies each operation to every arc in turn.
 */
using System;
using System.Collections.Generic;
using SiReferences;

namespace ZalvaVia
{
/// <summary>
/// Der Typ SiGeoArc ist geometrisches Objekt vom Typ Kreisbogen.
/// Dabei handelt es sich um einen Ausschnitt aus einem volständigen Kreis 
/// mit dem Radius 'radius' und seinem Mittelpunkt 'center'.
///   Der Kreisausschnitt 'sweepAngle' beginnt im Winkel 'wanf' (relativ zur x-Achse) 
/// und endet im  Winkel 'wend'.
/// </summary>
[Serializable()]
public class SiGeoArc : SiGeoObject
{
    /// <summary>
    /// Radius of the full circle the arc is cut from; Length, the end points and the bounding box
    /// all scale with it.
    /// </summary>
    private double radius;
    private SiPoint center = new SiPoint();
    /// <summary>
    /// Start and end angle in radians, as turned by SiAngle.AddAngle and converted with DegFromRad
    /// for the exchange output; SweepAngle is always computed from these two and never stored.
    /// </summary>
    private double wanf;
    private double wend;
    public SiGeoArc() : base(SiGeoObject.ObjType.ARC)
    { }
    /// <summary>
    /// Passes all base attributes to the base constructor and builds a new SiPoint from the source
    /// centre, so moving the copy's centre does not move the source.
    /// </summary>
    public SiGeoArc(SiGeoArc ar) : base(SiGeoObject.ObjType.ARC, ar.Layer, ar.Color, ar.ColorAcad, ar.DashStyle,
                                        ar.PixelWidth, ar.Id, ar.Z, ar.HighLight)
    {
        center = new SiPoint(ar.center);
        radius = ar.radius;
        wanf = ar.wanf;
        wend = ar.wend;
    }
    public SiGeoArc(SiPoint p, double r, double wa, double we) : base(SiGeoObject.ObjType.ARC)
    {
        center = new SiPoint(p);
        radius = r;
        wanf = wa;
        wend = we;
    }
    /// <summary>p1, p2 sind die Anfangs und Endpunkte der
    /// Kreisbogens, 'bulge' ist der Bulge des Kreisbogens.
    /// bulge = tan(rad(sweepAngle/4)) .
    /// Der Kreis verläuft von p1 nach p2 im Uhrzeigersinn wenn bulge positiv ist.</summary>
    public SiGeoArc(SiPoint p1, double bulge, SiPoint p2) : base(SiGeoObject.ObjType.ARC)
    {
        // SiSegment derives the centre, radius and both angles from the two chord end points and
        // the bulge; this constructor only takes over its results.
        SiSegment seg = new SiSegment(p1, bulge, p2);

        center = new SiPoint(seg.CenterPoint);
        radius = seg.Radius;
        wanf = seg.ArcStartAngle;
        wend = seg.ArcEndAngle;
    }
    /// <summary>p1, p2, p3 sind Punkte auf einem Kreisbogen.
    /// p1 ist der Anfangspunkt des Kreises von p1 nach p3 im Uhrzeigersinn wenn
    /// y(p2) > y(p1).</summary>
    public SiGeoArc(SiPoint p1, SiPoint p2, SiPoint p3) : base(SiGeoObject.ObjType.ARC)
    {
        // The centre is where the perpendicular bisectors of chords p1-p2 and p2-p3 cross; for
        // example p1 (-1,0), p2 (0,1), p3 (1,0) give bisectors through (-0.5,0.5) and (0.5,0.5)
        // that meet at (0,0), so the radius is 1.
        double winkel = p1.AngleTo(p2);
        double winkel1 = p2.AngleTo(p3);
        double dist = p1.DistanceTo(p2);   // Sehnenlänge 2
        double dist1 = p2.DistanceTo(p3);  // Sehnenlänge 3
        SiPoint p = new SiPoint(p1);
        // p is the midpoint of chord p1-p2 and p4 a second point on its normal; the normal's
        // length only has to be non-zero because the intersection below extends both lines.
        p.Polar(winkel, dist/2);   // auf der halben Sehne 2
        SiPoint p4 = p.Clone();  // p4 = unteren Punkt einer Normale auf Sehne 1
        p4.Polar(winkel + SiAngle.Rad90, 4*dist);  // p4 = oberer Punkt einer Normale auf Sehne 1

        SiPoint p5 = p2.Clone();
        p5.Polar(winkel1, dist1/2);  // auf der halben Sehne 3
        SiPoint p6 = p5.Clone();  // p6 = unterer Punkt einer Normale auf Sehne 2
        p6.Polar(winkel1 + SiAngle.Rad90, 4*dist);  // p6 = oberer Punkt einer Normale auf Sehne 2


        SiGeoLine l1 = new SiGeoLine(p, p4);
        SiGeoLine l2 = new SiGeoLine(p5, p6);
        // If the bisectors do not cross, IntersectLine returns 0 and the constructor returns
        // early, leaving the default centre, radius and angles.
        SiPoint pi = new SiPoint();

        // Schnittpunkt 'pi' der beiden Normalen ist der Mittelpunkt der Kreises.
        if (l1.IntersectLine(l2, SiGeoObject.ConstIntersect.ExtendBoth, ref pi) == 0)
            return;
        // Prüfung, ob Bogen im oder gegen den Uhrzeigersinn von p1 nach
        //   p3 verläuft.
        SiPoint p7 = new SiPoint(p3);
        // p3 is turned about p1 by minus the chord angle and then shifted so that p1 sits at the
        // origin with p1-p2 along the positive x axis; the sign of its y then tells on which side
        // of the chord p3 lies.
        p7.Rotate(p1, -winkel);
        p7.Move(-p1.X, -p1.Y);
        int rotdir = 0;
        if (p7.Y > 0)
            rotdir = 1;
        else
            rotdir = -1;
        center = pi;
        radius = pi.DistanceTo(p1);
        // The side decides which end point gives wanf and which gives wend, so for p3 on the other
        // side the two angles are swapped.
        if (rotdir > 0) {
            wanf = pi.AngleTo(p1);
            wend = pi.AngleTo(p3);
        }
        else {
            wanf = pi.AngleTo(p3);
            wend = pi.AngleTo(p1);
        }
    }
    /// <summary>Kreismittelpunkt.</summary>
    public SiPoint Center {
        // Returns a new point built from the centre, so changing the returned point does not move
        // the arc.
        get => new SiPoint(center);
        set {
            center = value;
        }
    }
    /// <summary>Kreisradius.</summary>
    public double Radius {
        get => radius;
        set {
            radius = value;
        }
    }

    /// <summary>Winkel des Anfang des Kreises (im Uhrzeigersinn von der X-Achse).</summary>
    public double StartAngle {
        get => wanf;
        set {
            wanf = value;
        }
    }

    /// <summary>Winkel des Ende des Kreises (im Uhrzeigersinn von der X-Achse).</summary>
    public double EndAngle {
        get => wend;
        set {
            wend = value;
        }
    }
    /// <summary>Kreisausschnittswinkel = Winkeldifferenz Ende - Anfang.</summary>
    public double SweepAngle {
        // Computed from both angles by SiAngle.AngleDiff; the setter keeps the start angle and
        // moves only the end angle.
        get => SiAngle.AngleDiff(wanf, wend);
        set {
            wend = SiAngle.AddAngle(wanf, value);
        }
    }
    /// <summary>Anfangspunkt, wenn Umlaufsrichtung des Kreisbogens im Uhrzeigersinn ist.</summary>
    public SiPoint P1 => center.Clone().Polar(wanf, radius);

    /// <summary>Endpunkt, wenn Umlaufsrichtung des Kreisbogens im Uhrzeigersinn ist.</summary>
    public SiPoint P2 => center.Clone().Polar(wend, radius);

    /// <summary>Mittelpunkt des Ausschnitt vom Kreis</summary>
    public SiPoint PMid
    {
        get
        {
            // Half the sweep is added to the start angle; for example start 0 and sweep π put PMid
            // at angle π/2 on the circle.
            double mitte = wanf + (SweepAngle / 2);
            return center.Clone().Polar(mitte, radius);
        }
    }

    /// <summary>Bulge = tangens(rad(sweepAngle/4)) .</summary>
    public double Bulge => Math.Tan(SweepAngle / 4);

    /// <summary>Länge des Kreisbogens.</summary>
    public double Length => Radius * SweepAngle;

    /// <summary>
    /// Copies only Layer and ColorAcad of the base attributes together with the geometry, so Id and
    /// the other attributes of this arc stay as they were; Mirror relies on this to replace the
    /// geometry in place.
    /// </summary>
    public SiGeoArc Set(SiGeoArc ar)
    {
        this.Layer = ar.Layer;
        this.ColorAcad = ar.ColorAcad;
        center = new SiPoint(ar.center);
        radius = ar.radius;
        wanf = ar.wanf;
        wend = ar.wend;
        return this;
    }
    /// <summary>
    /// Only the centre moves, because radius and angles describe the arc relative to it.
    /// </summary>
    public override SiGeoObject Move(double dx, double dy)
    {
        center.Move(dx, dy);
        return this;
    }
    public override SiGeoObject Move(SiPoint from, SiPoint to)
    {
        Move(to.X - from.X, to.Y - from.Y);
        return this;
    }
    public override SiGeoObject Polar(double rad, double dist)
    {
        center.Polar(rad, dist);
        return this;
    }
    public override SiGeoObject Rotate(SiPoint p, double rad)
    {
        // Both angles are turned by the same amount as the centre so the end points follow the
        // rotation while the gap between the angles is kept.
        wanf = SiAngle.AddAngle(wanf, rad);
        wend = SiAngle.AddAngle(wend, rad);
        center.Rotate(p, rad);
        return this;
    }
    public override SiGeoObject Scale(SiPoint p, double factor)
    {
        // The radius scales with the factor and the angles stay, so the arc keeps its sweep.
        radius *= factor;
        center.Scale(p, factor);
        return this;
    }
    public override SiGeoObject Scale(SiPoint p, double xfact, double yfact)
    {
        radius *= Math.Sqrt(Math.Abs(xfact * yfact));
        center.Scale(p, xfact, yfact);
        return this;
    }
    /// <summary>rad = Winkel der Mittelsenkrechten der Spiegelachse. </summary>
    public override SiGeoObject Mirror(SiPoint p, double rad)
    {
        // A reflection reverses the turning sense, so instead of mirroring the angles the arc is
        // rebuilt from its mirrored end points with the bulge negated.
        SiPoint p1 = new SiPoint(P1);
        SiPoint p2 = new SiPoint(P2);

        p1.Mirror(p, rad);
        p2.Mirror(p, rad);
        SiGeoArc mirrored = new SiGeoArc(p1, -Bulge, p2);
        mirrored.Layer = this.Layer;
        mirrored.ColorAcad = this.ColorAcad;
        Set(mirrored);
        return this;
    }
    /// <summary>p1, p2 = Punkte der Spiegelachse.</summary>
    public override SiGeoObject Mirror(SiPoint p1, SiPoint p2)
    {
        // The mirror axis is given by its angle from p1 to p2.
        return Mirror(p1, p1.AngleTo(p2));
    }
    public override SiGeoObject Clone()
    {
        return new SiGeoArc(this);
    }
    /// <summary>Löschen Objekt</summary>
    public SiGeoArc Clear()
    {
        // Resets the base attributes through Clear(ObjType.ARC), then zeroes the centre, radius
        // and both angles.
        Clear(SiGeoObject.ObjType.ARC);
        center.Clear();
        radius = 0.0D;
        wanf = 0.0D;
        wend = 0.0D;
        return this;
    }
    public SiSegment Segment()
    {
        return new SiSegment(center, radius, wanf, wend);
    }
    public override List<string> DxfStringList(ref long refwert)
    {
        // After the base entries, writes the circle subclass with centre (group codes 10, 20, and
        // 30 with z fixed at 0) and radius (40), then the arc subclass with start and end angle
        // (50, 51) converted from radians to degrees.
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
        data.Add("100");
        data.Add("AcDbArc");
        data.Add("50");
        data.Add(SiBase.DoubleToString(SiAngle.DegFromRad(StartAngle), 12));
        data.Add("51");
        data.Add(SiBase.DoubleToString(SiAngle.DegFromRad(EndAngle), 12));
        return data;
    }
    /// <summary> pFrom ist der Anfangspunkt des Liniensegments, pNearest ist der genaue Punkt 
    /// am Kreisbogen senkrecht übereinstimmend zu pFrom.
    /// Das Ergebnis ist der Betrag der Distanz zwischen pFrom und pNearest. </summary>
    public double NearestPoint(SiPoint pFrom, ref SiPoint pNearest)
    {
        // Works on a copy turned by minus the angle of chord P1-P2 and moved so the centre is at
        // the origin; pFrom goes through the same two steps, and the result point is moved and
        // turned back at the end.
        SiGeoArc arc1 = new SiGeoArc(this);
        SiPoint pp = new SiPoint(pFrom);
        SiPoint p0 = new SiPoint(0, 0);

        double winkel = -P1.AngleTo(P2);
        arc1.Rotate(Center, winkel);
        arc1.Move(Center, p0);
        pp.Rotate(Center, winkel);  
        pp.Move(Center, p0);
        
        double wink = p0.AngleTo(pp);
        double dist = 0;
         // A point at the centre has no direction, so the middle of the sweep is taken, since
         // every arc point is equally near.
         if (SiBase.IsEqual(pp.DistanceTo(p0), 0, SiBase.MPrec)) // Punkt in der Kreismitte
            wink =SiAngle.AddAngle(arc1.StartAngle, arc1.SweepAngle / 2);
        // When the direction from the centre falls within the sweep, the nearest point lies on the
        // circle in that direction; for example radius 2 and pp at (3,0) give pNearest (2,0) and a
        // distance of 1.
        if (SiAngle.AngleDiff(arc1.StartAngle, wink) <= arc1.SweepAngle)   // auf dem winkelrechten Bogenbereich
        {
            pNearest = new SiPoint(p0);
            pNearest.Polar(wink, Radius);
            dist = pp.DistanceTo(pNearest);
        }
        else 
        {
            // Otherwise the closer end point is taken; on equal distances P1 wins.
            if (pp.DistanceTo(arc1.P1) <= pp.DistanceTo(arc1.P2))
            {
                dist = pp.DistanceTo(arc1.P1);
                pNearest = new SiPoint(arc1.P1);
            }
            else
            {
                dist = pp.DistanceTo(arc1.P2);
                pNearest = new SiPoint(arc1.P2);
            }
        }
        // Undoes the move and then the rotation, in reverse order, so that pNearest is in the
        // caller's coordinates; dist needs no change because both steps keep distances.
        pNearest.Move(p0, Center);
        pNearest.Rotate(Center, -winkel);
        return dist;
    }
    public override void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
    {
        // Starts from the box of both end points and widens a side when its axis direction (90°,
        // 180°, 270°, 0° or 360°) lies within the sweep counted from the start, since the arc
        // reaches centre ± radius there.
        pmin = new SiPoint();
        pmax = new SiPoint();
        double swan = this.SweepAngle;
        pmin.X = Math.Min(P1.X, P2.X);
        pmin.Y = Math.Min(P1.Y, P2.Y);
        pmax.X = Math.Max(P1.X, P2.X);
        pmax.Y = Math.Max(P1.Y, P2.Y);
        // Bei einem Arbitraryen Start Winkel sind vom Mittelpunkt
        // des Kreises die +/- x und y Achsen in Betracht zu ziehen.

        if (SiAngle.AngleDiff(this.StartAngle, SiAngle.Rad90) <= swan)
            pmax.Y = center.Y + radius;
        if (SiAngle.AngleDiff(this.StartAngle, SiAngle.Rad180) <= swan)
            pmin.X = center.X - radius;
        if (SiAngle.AngleDiff(this.StartAngle, SiAngle.Rad270) <= swan)
            pmin.Y = center.Y - radius;
        if (SiAngle.AngleDiff(this.StartAngle, 0) <= swan ||
            SiAngle.AngleDiff(this.StartAngle, SiAngle.Rad360) <= swan)
            pmax.X = center.X + radius;
    }
    /// <summary>Der Punkt am Kreisbogen im Abstand 'dist' im
    /// Uhrzeigersinn vom Anfangspunkt des Kreisbogens - negativ = gegen im Uhrzeigersinn.
    /// Der Abstand wird angegeben im Uhrzeigersinn.</summary>
    public SiPoint PointAtDistance(double dist)
    {
        SiPoint p = new SiPoint(double.NaN, double.NaN);
        // Distances outside 0..Length, with MPrec slack, give a point with NaN coordinates; an arc
        // of near-zero length returns its start point.
        if ((dist < -SiBase.MPrec) || (dist > this.Length + SiBase.MPrec))
            return p;
        if (Length <= SiBase.MPrec)
            return new SiPoint(P1);
        // The share of the length scales the sweep; for example Length 10 and dist 2.5 add a
        // quarter of SweepAngle to the start angle.
        double angle = StartAngle + (dist / Length) * SweepAngle;
        p = center.Clone();
        return p.Polar(angle, radius);
    }
    /// <summary>Die Zugrichtung (in Radianten) am Kreisbogen im Abstand 'dist' im
    /// Uhrzeigersinn vom Anfangspunkt des Liniensegments.</summary>
    public double DirectionAtDistance(double dist)
    {
        // Uses the same range rules as PointAtDistance, returning NaN outside; the result is the
        // radius angle at that position plus 90°, the direction of the tangent there.
        double angle = double.NaN;
        if ((dist < -SiBase.MPrec) || (dist > this.Length + SiBase.MPrec))
            return angle;
        if (Length <= SiBase.MPrec)
            return SiAngle.AddAngle(StartAngle, SiAngle.Rad90);
        return SiAngle.AddAngle(StartAngle + (dist / Length) * SweepAngle, SiAngle.Rad90);
    }
    /// <summary>Prüfen, ob der Punkt 'pPoint' auf dem Kreis zu tol liegt. Punkte
    /// exakt am Kreis werden in pExact berechnet.</summary>
    public bool PointOnArc(SiPoint pPoint, double tol, ref SiPoint pExact)
    {
        // pExact is overwritten with the nearest arc point even when the test fails.
        if (this.NearestPoint(pPoint, ref pExact) <= tol)
            return true;
        return false;
    }

    /// <summary>Schnitt zwischen Kreisbogen und Linie.</summary>
    public int IntersectWithLine(SiGeoLine lineIn, SiGeoObject.ConstIntersect extend, ref SiPoint pointRet1, ref SiPoint pointRet2)
    {
        // Intersects the full circle first and then filters the candidates by the parts that must
        // not be extended: ExtendArg keeps points on this arc, ExtendThis keeps points on the
        // line, and No requires both.
        SiGeoCircle cir = new SiGeoCircle { Center = this.center, Radius = this.radius };
        int ret;
        ret = cir.IntersectWithLine(lineIn, extend, ref pointRet1, ref pointRet2);
        if (ret == 0)
            return ret;
        if (extend == SiGeoObject.ConstIntersect.ExtendBoth)
            return ret;

        int erg = 0;
        // Candidates are tested against a tenth of MPrec, and erg collects bit 1 for the first and
        // bit 2 for the second candidate.
        const double fak = 10;
        if (extend == SiGeoObject.ConstIntersect.ExtendArg)
        {
            double Prec = SiBase.MPrec / fak;
            if (PointOnArc(pointRet1, Prec, ref pointRet1))
                erg = 1;
            if (ret > 1 && PointOnArc(pointRet2, Prec, ref pointRet2))
                erg += 2;
        }
        if (extend == SiGeoObject.ConstIntersect.ExtendThis)
        {
            double Prec = SiBase.MPrec / fak;
            if (lineIn.PointOnLine(pointRet1, Prec, ref pointRet1))
                erg = 1;
            if (ret > 1 && lineIn.PointOnLine(pointRet2, Prec, ref pointRet2))
                erg += 2;
        }
        if (extend == SiGeoObject.ConstIntersect.No)
        {
            double Prec = SiBase.MPrec / fak;
            if (PointOnArc(pointRet1, Prec, ref pointRet1) && lineIn.PointOnLine(pointRet1, Prec, ref pointRet1))
                erg = 1;
            if (ret > 1 && PointOnArc(pointRet2, Prec, ref pointRet2) && lineIn.PointOnLine(pointRet2, Prec, ref pointRet2))
                erg += 2;
        }
        // Value 2 means that only the second candidate is valid, so it is moved into pointRet1 and
        // one point is reported.
        switch (erg)
        {
            case 0: return 0;
            case 1: return 1;
            case 2:
                {
                    pointRet1 = new SiPoint(pointRet2);
                    return 1;
                }
            case 3: return 2;
        }
        return 0;
    }
    /// <summary>Der Schnitt zweier Kreisbögen.</summary>
    public int IntersectWithArc(SiGeoArc arcIn, SiGeoObject.ConstIntersect extend, ref SiPoint pointRet1, ref SiPoint pointRet2)
    {
        double Prec = SiBase.MPrec / 10;

        // Arcs whose centres are equal within a tenth of MPrec return 0 at once, because their
        // circles meet either nowhere or everywhere.
        if (this.Center.Equal(arcIn.Center, Prec))
            return 0;
        SiPoint pmid = new SiPoint();
        // Copies of both arcs are moved so this centre is at the origin and turned so the other
        // centre lies on the positive x axis; the circle equations then reduce to x = a0 and y =
        // ±√(r0² − a0²).
        SiPoint pp = new SiPoint(Center);
        double winkel = Center.AngleTo(arcIn.Center);

        // move left circle (arc0) to zero on x axes
        SiGeoArc arc0 = new SiGeoArc(this);
        SiGeoArc arc1 = new SiGeoArc(arcIn);
        arc0.Move(pp, pmid);
        arc0.Rotate(pmid, -winkel);
        arc1.Move(pp, pmid);
        arc1.Rotate(pmid, -winkel);

        double r0 = arc0.Radius;
        double r1 = arc1.Radius;
        double dx1 = arc1.Center.X;   // Abstand der Zentren
        double dy = 0;
        // Centres farther apart than the two radii together cannot meet.
        if (Math.Abs(dx1) > r0 + r1 + Prec)  // no intersect
            return 0;
        // Worked example: with r0 = 5, r1 = 5 and centres 8 apart, a0 = (25 − 25 + 64)/16 = 4 and
        // test = 25 − 16 = 9, so the points are (4, 3) and (4, −3).
        double a0 = (r0*r0 - r1*r1 + dx1*dx1)/(2*dx1);
        double test = r0*r0 - a0*a0;
        if (test < -Prec)       // one circle inside the other, no intersect
            return 0;
        int erg = 0;
        // A test value within Prec of zero means the circles touch, giving the single point (a0,
        // 0).
        if (test <= Prec)       // one intersect after rotation
        {
            pointRet1 = new SiPoint(a0, 0);
            if (IntersectArcWithArcValidPoint(pointRet1, arc0, arc1, extend, Prec))
                erg = 1;
        }
        else
        {
            dy = Math.Sqrt(test);
            pointRet1 = new SiPoint(a0, dy);
            pointRet2 = new SiPoint(a0, -dy);
            erg = 0;
            if (IntersectArcWithArcValidPoint(pointRet1, arc0, arc1, extend, Prec))
                erg = 1;
            if (IntersectArcWithArcValidPoint(pointRet2, arc0, arc1, extend, Prec))
                erg += 2;
        }
        // Valid points are turned back by winkel and moved from the origin back to this centre;
        // case 2 first moves the second point into pointRet1, and case 0 clears both points.
        switch (erg)
        {
            case 0:
                {
                    pointRet1.Clear();
                    pointRet2.Clear();
                    return 0;
                }
            case 1:
                {
                    pointRet1.Rotate(pmid, winkel);
                    pointRet1.Move(pmid, pp);
                    pointRet2.Clear();
                    return 1;
                }
            case 2:
                {
                    pointRet1 = new SiPoint(pointRet2);
                    pointRet1.Rotate(pmid, winkel);
                    pointRet1.Move(pmid, pp);
                    pointRet2.Clear();
                    return 1;
                }
            case 3:
                {
                    pointRet1.Rotate(pmid, winkel);
                    pointRet1.Move(pmid, pp);
                    pointRet2.Rotate(pmid, winkel);
                    pointRet2.Move(pmid, pp);
                    return 2;
                }
        }
        return 0;
    }
    /// <summary>
    /// Decides whether a candidate counts: with No it must lie on both copies, ExtendThis checks
    /// only the copy of arcIn, ExtendArg only the copy of this arc, and ExtendBoth accepts every
    /// candidate.
    /// </summary>
    private bool IntersectArcWithArcValidPoint(SiPoint point, SiGeoArc arc, SiGeoArc arc1, SiGeoObject.ConstIntersect extend, double tol)
    {
        SiPoint pExact = new SiPoint();
        if (extend == SiGeoObject.ConstIntersect.No && arc.PointOnArc(point, tol, ref pExact) &&
            arc1.PointOnArc(point, tol, ref pExact))
            return true;
        if (extend == SiGeoObject.ConstIntersect.ExtendThis && arc1.PointOnArc(point, tol, ref pExact))
            return true;
        if (extend == SiGeoObject.ConstIntersect.ExtendArg && arc.PointOnArc(point, tol, ref pExact))
            return true;
        if (extend == SiGeoObject.ConstIntersect.ExtendBoth)
            return true;
        return false;
    }
}
/// <summary>Eine Liste vom Typ SiGeoArc.</summary>
public class SiGeoArcList : List<SiGeoArc>
{
    /// <summary>SiArcList als SiGeoObjectList.</summary>
    public SiGeoObjectList AsSiGeoObjectList
    {
        get
        {
            // The new list holds the same arc objects, not copies, so changes through it affect
            // this list's arcs.
            SiGeoObjectList ret = new SiGeoObjectList();
            foreach (SiGeoObject obj in this)
            {
                ret.Add(obj);
            }
            return ret;
        }
    }


    /// <summary>Alle SiGeoArc in SiArcList um (dx,dy) verschieben.</summary>
    public SiGeoArcList Move(double dx, double dy)
    {
        foreach (SiGeoArc aS in this)
            aS.Move(dx, dy);
        return this;
    }

    /// <summary>Alle SiGeoArc in SiArcList um (to.X - from.X, to.Y - from.Y) 
    /// verschieben.</summary>
    public SiGeoArcList Move(SiPoint from, SiPoint to)
    {
        return Move(to.X - from.X, to.Y - from.Y);
    }

    /// <summary>Alle SiGeoArc in SiArcList im Winkel 'rad' im Abstand
    /// 'dist' vom Punkt (0,0) verschieben.</summary>
    public SiGeoArcList Polar(double rad, double dist)
    {
        // Moves by the offset dist·cos(rad), dist·sin(rad); for example rad 0 and dist 3 shift
        // every arc by (3, 0).
        return Move(dist * Math.Cos(rad), dist * Math.Sin(rad));
    }

    /// <summary>Alle SiGeoArc in SiArcList um 'p' um Winkel 'rad' (im Uhrzeigersinn
    /// von der x-Achse angegeben) drehen.</summary>
    public SiGeoArcList Rotate(SiPoint p, double rad)
    {
        foreach (SiGeoArc aS in this)
            aS.Rotate(p, rad);
        return this;
    }

    /// <summary>Alle SiGeoArc in SiArcList vom Mittelpunkt 'p' um 'factor' skalieren.</summary>
    public SiGeoArcList Scale(SiPoint p, double factor)
    {
        foreach (SiGeoArc aS in this)
            aS.Scale(p, factor);
        return this;
    }

    /// <summary> Alle SiGeoArc in SiArcList vom Mittelpunkt 'p' um den Faktor 'xfact' und 'yfact' 
    /// skalieren.</summary>
    public SiGeoArcList Scale(SiPoint p, double xfact, double yfact)
    {
        foreach (SiGeoArc aS in this)
            aS.Scale(p, xfact, yfact);
        return this;
    }

    /// <summary>Spiegelt alle SiGeoArc in SiArcList über eine senkrechte durch den Punkt 'p'.
    /// rad = Winkel der Mittelsenkrechten.</summary>
    public SiGeoArcList Mirror(SiPoint p, double rad)
    {
        foreach (SiGeoArc aS in this)
            aS.Mirror(p, rad);
        return this;
    }
    /// <summary>Spiegelt alle SiGeoArc in SiArcList gegeben eine Linie mit den Endpunkten 'p1' und
    /// 'p2' (dazu siehe Mirror(SiPoint, rad).</summary>
    public SiGeoArcList Mirror(SiPoint p1, SiPoint p2)
    {
        return Mirror(p1, p1.AngleTo(p2));
    }

    /// <summary>Generiert eine neue SiArcList von Kopien aller Elementen
    /// der gegebenen SiArcList.</summary>
    public SiGeoArcList Clone()
    {
        SiGeoArcList ret = new SiGeoArcList();
        // Each arc goes through the copy constructor, so the new list shares no arc objects with
        // this one.
        for (int i = 0; i < this.Count; i++)
            ret.Add(new SiGeoArc(this[i]));
        return ret;
    }
    /// <summary>Minimaler und maximaler Punkt aller Elemente der SiGeoArcList.</summary>
    public void MinMaxPoint(out SiPoint pmin, out SiPoint pmax)
    {
        // An empty list gives two fresh default points; otherwise the first arc's box seeds the
        // running minimum and maximum, and each arc, the first included again, widens them.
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
