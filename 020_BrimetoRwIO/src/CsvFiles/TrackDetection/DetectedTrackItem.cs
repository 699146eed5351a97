/*
 * Holds one detected track position as values fixed at construction: point number, confidence,
 * estimated station, left rail, centre and right rail points, signed cant, gauge, reference sides
 * and track-to-track distance. All setters are private, so an instance does not change after it is
 * built.
 */
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.CsvFiles.TrackDetection
{
    public class DetectedTrackItem
    {
        /// <summary>
        /// Arguments map one to one onto properties; nothing is validated, and only the point
        /// number is converted.
        /// </summary>
        public DetectedTrackItem(int pointNumber, double confidence, double station, Point3D leftRail, Point3D trackCenter, Point3D rightRail, double signedCant, double gauge, Side heightRefSide, Side positionRefSide, double trackToTrackDistance)
        {
            // The integer is kept as text, formatted by int.ToString() with the current culture.
            PointNumber = pointNumber.ToString();
            Confidence = confidence;
            StationEstimate = station;
            LeftRail = leftRail;
            TrackCenter = trackCenter;
            RightRail = rightRail;
            SignedCant = signedCant;
            Gauge = gauge;
            HeightRefSide = heightRefSide;
            PositionRefSide = positionRefSide;
            TrackToTrackDistance = trackToTrackDistance;
        }

        /// <summary>
        ///     Gets the point number.
        /// </summary>
        public string PointNumber { get; private set; }

        /// <summary>
        ///     Gets the confidence property.
        /// </summary>
        public double Confidence { get; private set; }

        public double StationEstimate { get; private set; }

        /// <summary>
        ///     Gets the left rail point.
        /// </summary>
        public Point3D LeftRail { get; private set; }

        /// <summary>
        ///     Gets the track center.
        /// </summary>
        public Point3D TrackCenter { get; private set; }

        /// <summary>
        ///     Gets the right rail.
        /// </summary>
        public Point3D RightRail { get; private set; }

        /// <summary>
        ///     Gets the signed cant.
        /// </summary>
        public double SignedCant { get; private set; }

        /// <summary>
        ///     Gets the gauge.
        /// </summary>
        public double Gauge { get; private set; }

        public Side HeightRefSide { get; private set; }

        public Side PositionRefSide { get; private set; }

        public double TrackToTrackDistance { get; private set; }
    }
}
