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
        double runBefore = (RefersToChainage ? (StationInternal - prev.StationInternal) : (StationLocal - prev.StationLocal));
        double runAfter = (RefersToChainage ? (next.StationInternal - StationInternal) : (next.StationLocal - StationLocal));
        if (runBefore <= 0.0 || runAfter <= 0.0)
        {
            return false;
        }
        double riseBefore = VirtualElevation - prev.VirtualElevation;
        double riseAfter = next.VirtualElevation - VirtualElevation;
        if (curveType != VerticalCurveType.Parabel)
        {
            if (curveType == VerticalCurveType.Kreisbogen)
            {
                // Kreisbogen branch: it turns both grades into angles, takes the tangent length
                // |R·tan(Δ/2)|, and projects it onto the station axis with each side's cosine, so
                // offsetL and offsetR may differ.
                double angleBefore = Math.Atan2(riseBefore, runBefore);
                double angleAfter = Math.Atan2(riseAfter, runAfter);
                double angleChange = angleAfter - angleBefore;
                double tangentLength = Math.Abs(Radius * Math.Tan(angleChange / 2.0));
                offsetL = tangentLength * Math.Cos(angleBefore);
                offsetR = tangentLength * Math.Cos(angleAfter);
                return !angleChange.Equals(0.0);
            }
            throw new ArgumentException(curveType.ToString());
        }
        // Parabel branch: offset = |R/2 · grade change| on both sides. Example: grades +0.01
        // then −0.02 with R=10000 give |5000·(−0.03)| = 150 each side.
        double gradeBefore = riseBefore / runBefore;
        double gradeChange = riseAfter / runAfter - gradeBefore;
        offsetL = Math.Abs(Radius / 2.0 * gradeChange);
        offsetR = offsetL;
        return !gradeChange.Equals(0.0);
    }
}
