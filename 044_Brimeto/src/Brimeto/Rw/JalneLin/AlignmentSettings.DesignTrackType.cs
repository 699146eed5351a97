/*
 * Settings from the core library's design track type, which names the same track standards as
 * TrackType; a name TrackType does not hold gives Unknown.
 */
using System;
using Brimeto.Rw.Core.Track.Factory;

namespace Brimeto.Rw.JalneLin
{
    public partial class AlignmentSettings
    {
        public AlignmentSettings(DesignTrackType designTrackType, VerticalCurveType verticalCurveType,
            bool indirectCalculation, bool perpendicularToGradient, bool perpendicularToCant,
            double maxOffsetValue)
            : this(ToTrackType(designTrackType), verticalCurveType, indirectCalculation, perpendicularToGradient,
                perpendicularToCant, maxOffsetValue)
        {
        }

        private static TrackType ToTrackType(DesignTrackType designTrackType)
        {
            TrackType trackType;
            return Enum.TryParse(designTrackType.ToString(), out trackType) ? trackType : TrackType.Unknown;
        }
    }
}
