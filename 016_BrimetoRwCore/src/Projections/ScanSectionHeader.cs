/*
 * Stores a flat, immutable summary of a scan section: name, timestamp, local station, half
 * thickness, side-track count and point count, without the track or the points themselves.
 * ToString formats it with invariant culture.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.Projections
{
    public sealed class ScanSectionHeader
    {
        /// <summary>
        /// Unlike ScanSection, the constructor checks nothing, so an empty name or a negative
        /// thickness is stored as given.
        /// </summary>
        public ScanSectionHeader(string analysis3DName, DateTimeOffset timestamp, double localStation, double halfSectionThickness, int numSideTracks, long pointCount)
        {
            Analysis3DName = analysis3DName;
            Timestamp = timestamp;
            LocalStation = localStation;
            HalfSectionThickness = halfSectionThickness;
            NumSideTracks = numSideTracks;
            PointCount = pointCount;
        }

        public string Analysis3DName { get; }

        public DateTimeOffset Timestamp { get; }

        public double LocalStation { get; }

        public double HalfSectionThickness { get; }

        public int NumSideTracks { get; }

        /// <summary>
        /// A long is used, so counts beyond the int range fit.
        /// </summary>
        public long PointCount { get; }

        public override string ToString()
        {
            // Example: a section at 12.5 m with 300 points prints as "<name> at l=12.5m with 300
            // points".
            return string.Format(NumberFormatInfo.InvariantInfo, "{0} at l={1:0.0###}m with {2} points", Analysis3DName, LocalStation, PointCount);
        }
    }
}
