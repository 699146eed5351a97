/*
 * Holds one vertical alignment intersection point (stations, virtual elevation, rounding radius)
 * and computes how far before and after it the vertical rounding curve reaches. The previous and
 * next points supply the two grades. RefersToChainage picks internal or local stations for every
 * distance.
 */
using System;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.JalneLin;
using VerticalCurveType = Brimeto.Rw.JalneLin.VerticalCurveType;

namespace JalneLin.Mainpoints.Internal;

internal struct CTrasseVerticalItem
{
    public readonly double StationLocal;

    public readonly double StationInternal;

    public readonly bool RefersToChainage;

    public readonly double VirtualElevation;

    public readonly double Radius;

    public CTrasseVerticalItem(double stationLocal, double stationInternal, bool refersToChainage, double virtualElevation, double radius)
    {
        StationLocal = stationLocal;
        StationInternal = stationInternal;
        RefersToChainage = refersToChainage;
        VirtualElevation = virtualElevation;
        Radius = radius;
    }

    /// <summary>
    /// Checks only that both stations are numbers; elevation and radius are not checked here.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (!double.IsNaN(StationLocal))
            {
                return !double.IsNaN(StationInternal);
            }
            return false;
        }
    }

    /// <summary>
    /// Returns false, with offsets left at 0, when the radius is 0 or NaN, or when either neighbour
    /// is not strictly further along. It also returns false when the grade does not change,
    /// although offsets are still assigned then (0 in both formulas). Any curve type other than
    /// Kreisbogen or Parabel throws ArgumentException.
    /// </summary>
    public bool TryGetVerticalRoundingStationOffsets(CTrasseVerticalItem prev, CTrasseVerticalItem next, VerticalCurveType curveType, out double offsetL, out double offsetR)
    {
        offsetL = 0.0;
        offsetR = 0.0;
        if (Radius.Equals(0.0) || double.IsNaN(Radius))
        {
            return false;
        }
        // Both distances must use the same station kind as this point, so the neighbours are read
        // with the same RefersToChainage choice.
        double num = (RefersToChainage ? (StationInternal - prev.StationInternal) : (StationLocal - prev.StationLocal));
        double num2 = (RefersToChainage ? (next.StationInternal - StationInternal) : (next.StationLocal - StationLocal));
        if (num <= 0.0 || num2 <= 0.0)
        {
            return false;
        }
        double num3 = VirtualElevation - prev.VirtualElevation;
        double num4 = next.VirtualElevation - VirtualElevation;
        if (curveType != VerticalCurveType.Parabel)
        {
            if (curveType == VerticalCurveType.Kreisbogen)
            {
                // Kreisbogen branch: it turns both grades into angles, takes the tangent length
                // |R·tan(Δ/2)|, and projects it onto the station axis with each side's cosine, so
                // offsetL and offsetR may differ.
                double num5 = Math.Atan2(num3, num);
                double num6 = Math.Atan2(num4, num2);
                double num7 = num6 - num5;
                double num8 = Math.Abs(Radius * Math.Tan(num7 / 2.0));
                offsetL = num8 * Math.Cos(num5);
                offsetR = num8 * Math.Cos(num6);
                return !num7.Equals(0.0);
            }
            throw new ArgumentException(curveType.ToString());
        }
        // Parabel branch: offset = |R/2 · grade change| on both sides. Example: grades +0.01
        // then −0.02 with R=10000 give |5000·(−0.03)| = 150 each side.
        double num9 = num3 / num;
        double num10 = num4 / num2 - num9;
        offsetL = Math.Abs(Radius / 2.0 * num10);
        offsetR = offsetL;
        return !num10.Equals(0.0);
    }
}
