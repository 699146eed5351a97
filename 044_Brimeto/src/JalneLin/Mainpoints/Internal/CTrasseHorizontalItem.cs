/*
 * Holds one immutable horizontal track element (type, length, start and end radius) and works out
 * which main point types to report where it meets the element that follows. GenerateMainPoints is
 * the entry point. It first asks TrySelectSinglePriorityMainPoint whether a straight or a circular
 * arc on either side settles a single point. If not, it reports the end point of this element and
 * then the start point of the next. GetHorizontalMainPoint turns an element type, a side (start or
 * end) and the change in curvature along the element into a point type, using GetCurvature to turn
 * radii into curvatures.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.JalneLin.Mainpoints;

namespace JalneLin.Mainpoints.Internal;

using HET = Brimeto.Rw.Core.Track.Metadata.IntervalData.HorizontalTrackElementType;

/// <summary>
/// Value type with readonly fields only, so an item never changes after construction and is passed
/// to methods by copy.
/// </summary>
internal struct CTrasseHorizontalItem
{
    public readonly double StationLocal;

    public readonly double StationInternal;

    public readonly HET ElementType;

    public readonly double Length;

    /// <summary>
    /// Radius1 and Radius2 are the radii at the start and end of the element; their signs are
    /// compared, and 0 is read as zero curvature.
    /// </summary>
    public readonly double Radius1;

    public readonly double Radius2;

    public CTrasseHorizontalItem(double stationLocal, double stationInternal, HET elementType, double length, double radius1, double radius2)
    {
        StationLocal = stationLocal;
        StationInternal = stationInternal;
        ElementType = elementType;
        Length = length;
        Radius1 = radius1;
        Radius2 = radius2;
    }

    /// <summary>
    /// Checks are ordered by priority: a straight on either side wins over an arc, and an arc wins
    /// over any transition curve. For example, Gerade followed by Kreisbogen asks the next element
    /// for its start point and gets BA. Klothoide followed by Klothoide matches nothing and returns
    /// false.
    /// </summary>
    private bool TrySelectSinglePriorityMainPoint(CTrasseHorizontalItem next, out MainpointType type)
    {
        HET elementType = ElementType;
        HET nextElementType = next.ElementType;
        if (elementType == HET.Gerade && nextElementType == HET.Gerade)
        {
            type = MainpointType.RP;
            return true;
        }
        // Both-straight was caught above, so here only the next element decides the point.
        if (elementType == HET.Gerade)
        {
            type = next.GetHorizontalMainPoint(elementStart: true);
            return true;
        }
        if (nextElementType == HET.Gerade)
        {
            type = GetHorizontalMainPoint(elementStart: false);
            return true;
        }
        if (elementType == HET.Kreisbogen && nextElementType == HET.Kreisbogen)
        {
            type = MainpointType.BW;
            return true;
        }
        if (elementType == HET.Kreisbogen)
        {
            type = next.GetHorizontalMainPoint(elementStart: true);
            return true;
        }
        if (nextElementType == HET.Kreisbogen)
        {
            type = GetHorizontalMainPoint(elementStart: false);
            return true;
        }
        // Neither neighbour is a straight or an arc; GenerateMainPoints then reports both sides
        // separately.
        type = MainpointType.UNBEKANNT;
        return false;
    }

    private MainpointType GetHorizontalMainPoint(bool elementStart)
    {
        double curvature1 = Math.Abs(GetCurvature(Radius1));
        double curvature2 = Math.Abs(GetCurvature(Radius2));
        // curvatureRisesInward is forced false when the radii have opposite signs. Otherwise it is true when
        // absolute curvature rises along the element (at the start) or falls (at the end).
        // Example: R1=0, R2=500 gives curvatures 0 and 0.002; at the start 0<0.002 is true, so a
        // Klothoide yields UA, and at the end 0>0.002 is false, giving UE. Equal curvatures always
        // give false.
        bool curvatureRisesInward = (!(Radius1 < 0.0) || !(Radius2 > 0.0)) && ((!(Radius1 > 0.0) || !(Radius2 < 0.0)) ? (elementStart ? (curvature1 < curvature2) : (curvature1 > curvature2)) : false);
        switch (ElementType)
        {
            case HET.Gerade:
                return MainpointType.NONE;
            // Arcs ignore curvatureRisesInward; only the side picks BA or BE.
            case HET.Kreisbogen:
                if (!elementStart)
                {
                    return MainpointType.BE;
                }
                return MainpointType.BA;
            case HET.Klothoide:
                if (!curvatureRisesInward)
                {
                    return MainpointType.UE;
                }
                return MainpointType.UA;
            case HET.InverseKlothoide:
                if (!curvatureRisesInward)
                {
                    return MainpointType.UEB;
                }
                return MainpointType.UAB;
            case HET.HeringKlothoide:
                if (!curvatureRisesInward)
                {
                    return MainpointType.UEbs;
                }
                return MainpointType.UAbs;
            case HET.S_Klothoide:
                if (!curvatureRisesInward)
                {
                    return MainpointType.UEs;
                }
                return MainpointType.UAs;
            case HET.WienerBogen:
                if (!curvatureRisesInward)
                {
                    return MainpointType.UEss;
                }
                return MainpointType.UAss;
            case HET.KosinusBogen:
                if (!curvatureRisesInward)
                {
                    return MainpointType.UEwb;
                }
                return MainpointType.UAwb;
            case HET.Cosinusbogen_like_DIN:
                if (!curvatureRisesInward)
                {
                    return MainpointType.UEC;
                }
                return MainpointType.UAC;
            case HET.Sinoide:
                if (!curvatureRisesInward)
                {
                    return MainpointType.UES;
                }
                return MainpointType.UAS;
            // Richtungspunkt and Kilometersprung produce a point only at their start; their end
            // gives NONE.
            case HET.Richtungspunkt:
                if (!elementStart)
                {
                    return MainpointType.NONE;
                }
                return MainpointType.RP;
            case HET.Kilometersprung:
                if (!elementStart)
                {
                    return MainpointType.NONE;
                }
                return MainpointType.KS;
            // These parabola and polynomial types all share the UAcp/UEcp pair.
            case HET.Brosss:
            case HET.KubischeParabel:
            case HET.KubischeParabelNachDIN:
            case HET.KubischeParabelNachSchramm:
            case HET.BiquadratischeParabel:
            case HET.Polynomkurve:
                if (!curvatureRisesInward)
                {
                    return MainpointType.UEcp;
                }
                return MainpointType.UAcp;
            case HET.KlothoidischerUebergangsbogen:
                if (!curvatureRisesInward)
                {
                    return MainpointType.UEwc;
                }
                return MainpointType.UAwc;
            // Unlisted types, like Gerade, give NONE.
            default:
                return MainpointType.NONE;
        }
    }

    /// <summary>
    /// Radius 0 maps to curvature 0 instead of infinity; the test is an exact equality, so tiny
    /// nonzero radii still give large curvatures.
    /// </summary>
    private static double GetCurvature(double radius)
    {
        if (!radius.Equals(0.0))
        {
            return 1.0 / radius;
        }
        return 0.0;
    }

    /// <summary>
    /// Lazy iterator yielding zero, one or two types; nothing is computed until enumeration. A
    /// priority result whose underlying value is 0 yields nothing. In the fallback, this element's
    /// end point is always yielded, but the next element's start point only when nonzero.
    /// </summary>
    public IEnumerable<MainpointType> GenerateMainPoints(CTrasseHorizontalItem next)
    {
        MainpointType type;
        if (TrySelectSinglePriorityMainPoint(next, out type))
        {
            if (type != MainpointType.NONE)
            {
                yield return type;
                yield break;
            }
        }
        else
        {
            MainpointType endMainPoint = GetHorizontalMainPoint(elementStart: false);
            MainpointType nextStartMainPoint = next.GetHorizontalMainPoint(elementStart: true);
            yield return endMainPoint;
            if (nextStartMainPoint != MainpointType.NONE)
            {
                yield return nextStartMainPoint;
            }
        }
    }
}
