/*
 * Immutable record of which rail is the height reference and which is the position reference at
 * one parametric location along the spline. ToString prints t to six decimals in the invariant
 * culture, followed by the two sides prefixed with H and P.
 */
using System.Globalization;

namespace Brimeto.Rw.Core.Track.Geometry
{
    public readonly struct LocalReferenceRailInfo
    {
        public readonly double ParametricLocation;
        public readonly Side HeightReferenceRail;
        public readonly Side PositionReferenceRail;

        public LocalReferenceRailInfo(double parametricLocation, Side heightReferenceRail, Side positionReferenceRail)
        {
            ParametricLocation = parametricLocation;
            HeightReferenceRail = heightReferenceRail;
            PositionReferenceRail = positionReferenceRail;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture.NumberFormat, "t={0:F6} H{1} P{2}", ParametricLocation, HeightReferenceRail, PositionReferenceRail);
        }
    }
}
