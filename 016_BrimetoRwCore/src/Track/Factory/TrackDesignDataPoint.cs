/*
 * Design-data variant of TrackDataPoint that also holds the point's local chainage and a cant
 * offset. Both are set only by the constructor. ToString is inherited unchanged, so neither value
 * appears in its text.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Factory
{
    public class TrackDesignDataPoint : TrackDataPoint
    {
        public TrackDesignDataPoint(double easting, double northing, double elevation, double inclination, double gauge, Side heightReferenceRail, Side positionReferenceRail, double localChainage, double cantOffset)
            : base(easting, northing, elevation, inclination, gauge, heightReferenceRail, positionReferenceRail)
        {
            LocalChainage = localChainage;
            CantOffset = cantOffset;
        }

        public double LocalChainage { get; private set; }

        public double CantOffset { get; private set; }
    }
}
