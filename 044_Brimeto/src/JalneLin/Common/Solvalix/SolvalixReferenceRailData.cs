/*
 * Represents one reference point: a station on the track's local chainage paired with the station
 * measured along the driving edge. It also records which rail is the height reference and which is
 * the position reference. The string constructor parses the rail sides. The chainage builder calls
 * Validate against the previously accepted point, then TryClamp against the track's local range.
 * Properties cannot change after construction, so clamping returns a new instance instead of
 * moving this one.
 */
namespace JalneLin.Common.Solvalix
{
    using System;
    using System.Globalization;
    using System.IO;
    using JalneLin.Interfaces;
    using Brimeto.Rw.Core;

    /// <summary>
    /// Solvalix specific reference point data
    /// </summary>
    public sealed class SolvalixReferenceRailData : IAlignmentReferenceRailData
    {
        /// <summary>
        /// Tolerance for matching start and end stations
        /// </summary>
        public const double LocalStationTolerance = 0.01;

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public SolvalixReferenceRailData(double localStation,
            double drivingEdgeStation,
            Side heightReferenceRail,
            Side positionReferenceRail)
        {
            this.LocalStation = localStation;
            this.HeightReferenceRail = heightReferenceRail;
            this.PositionReferenceRail = positionReferenceRail;
            this.DrivingEdgeStation = drivingEdgeStation;
        }

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public SolvalixReferenceRailData(double localStation,
            double drivingEdgeStation,
            string heightReferenceRail,
            string positionReferenceRail)
            : this(localStation,
                drivingEdgeStation,
                ConvertRefString(heightReferenceRail),
                ConvertRefString(positionReferenceRail))
        {
        }

        private static Side ConvertRefString(string str)
        {
            // Accepts one or two characters and decides by the last one, ignoring case: "L", "l"
            // and "xL" give Left, and "R" and "xr" give Right. Null, empty, longer strings and
            // other letters throw ArgumentException.
            if (string.IsNullOrEmpty(str) ||
                str.Length > 2)
            {
                throw new ArgumentException(str ?? "null");
            }

            switch (Char.ToUpperInvariant(str[str.Length - 1]))
            {
                case 'L':
                    return Side.Left;
                case 'R':
                    return Side.Right;
                default:
                    throw new ArgumentException(str);
            }
        }

        /// <summary>
        /// Local station
        /// </summary>
        public double LocalStation
        {
            get;
            private set;
        }

        /// <summary>
        /// Height reference
        /// </summary>
        public Side HeightReferenceRail
        {
            get;
            private set;
        }

        /// <summary>
        /// Position reference
        /// </summary>
        public Side PositionReferenceRail
        {
            get;
            private set;
        }

        /// <summary>
        /// Driving edge station
        /// </summary>
        public double DrivingEdgeStation
        {
            get;
            private set;
        }

        internal bool TryClamp(double localMin, double localMax, out SolvalixReferenceRailData result)
        {
            double station = this.LocalStation;
            // Inclusive range: a point exactly on either end is returned unchanged, as the same
            // instance.
            if (localMin <= station && station <= localMax)
            {
                result = this;
                return true;
            }

            double deltaStation;

            // E.g. localMin 0.000, station -0.004 and driving-edge 100.000 give a point at 0.000
            // with driving-edge 100.004, moving both stations by the same amount.
            deltaStation = localMin - station;
            if (0.0 < deltaStation && deltaStation <= LocalStationTolerance)
            {
                // clamping the begin station

                result = new SolvalixReferenceRailData(localMin,
                    this.DrivingEdgeStation + deltaStation,
                    this.HeightReferenceRail,
                    this.PositionReferenceRail);

                return true;
            }

            // E.g. localMax 500.000, station 500.006 and driving-edge 612.000 give a point at
            // 500.000 with driving-edge 611.994.
            deltaStation = station - localMax;
            if (0.0 < deltaStation && deltaStation <= LocalStationTolerance)
            {
                // clamping the end station

                result = new SolvalixReferenceRailData(localMax,
                    this.DrivingEdgeStation - deltaStation,
                    this.HeightReferenceRail,
                    this.PositionReferenceRail);

                return true;
            }

            // More than LocalStationTolerance outside either end: no point is returned.
            result = null;
            return false;
        }

        internal void Validate(SolvalixReferenceRailData previous)
        {
            if (previous == null)
            {
                return;
            }

            // Both stations must strictly increase, so equal stations also throw; the prefixes
            // stationAX and stationFK tell which of the two failed.
            if (previous.LocalStation >= this.LocalStation)
            {
                throw new InvalidDataException(string.Format(NumberFormatInfo.InvariantInfo, "stationAX {0} -> {1}",
                    previous.LocalStation,
                    this.LocalStation));
            }

            if (previous.DrivingEdgeStation >= this.DrivingEdgeStation)
            {
                throw new InvalidDataException(string.Format(NumberFormatInfo.InvariantInfo, "stationFK {0} -> {1}",
                    previous.DrivingEdgeStation,
                    this.DrivingEdgeStation));
            }
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // Used in exception messages by the chainage builder; HeightReferenceRail is not
            // included.
            return string.Format(NumberFormatInfo.InvariantInfo, "stationAX={0:F3} stationFK={1:F3} FK/pRef={2}",
                this.LocalStation,
                this.DrivingEdgeStation,
                this.PositionReferenceRail);
        }
    }
}
