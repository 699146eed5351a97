/*
 * Describes one line-point measurement by its slope distance and by horizontal and vertical angles
 * between the station-to-prism ray and the line direction; Create builds it from a line point and
 * the line's direction vector.
 */
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles.Intern;

namespace Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles
{
    public class GedoRecLineMeasurmentInfo
    {
        internal static GedoRecLineMeasurmentInfo Create(GedoRecLinePoint linePoint, Vector3D direction)
        {
            var meas = linePoint.TotalStationMeasurement;
            var toPrism = new Vector3D(meas.TotalStation.Point, meas.PrismCenter);
            if (toPrism.SquaredLength() <= 0)
                throw new InvalidDataException("zero length total station measurement");

            // Uses either the line direction or its reverse, whichever points the same way as the
            // ray, so both angles are measured against a forward-facing direction.
            var front = Vector3D.DotProductNormalized(toPrism, direction) > 0 ? +direction : -direction;

            var dirProj = new Vector2D(front.X, front.Y);
            var prmProj = new Vector2D(toPrism.X, toPrism.Y);
            var ha = Angle.FromRad(Vector2D.SignedAngle(dirProj, prmProj));

            // The second angle compares (horizontal length, height) pairs, that is, the ray's
            // elevation against the line's; e.g. a level line with the prism 1 m higher at 10 m
            // gives about 5.7°.
            dirProj = new Vector2D(dirProj.Length(), front.Z);
            prmProj = new Vector2D(prmProj.Length(), toPrism.Z);
            var va = Angle.FromRad(Vector2D.SignedAngle(dirProj, prmProj));

            // The raw slope distance, without the prism constant added.
            var dist = meas.MeasuredDistance;
            return new GedoRecLineMeasurmentInfo(linePoint.PtNo, dist, ha, va);
        }

        public GedoRecLineMeasurmentInfo(string ptno, double measuredDistance, Angle relativeHorizontalAngle, Angle relativeVerticalAngle)
        {
            PointNumber = ptno ?? throw new System.ArgumentNullException(nameof(ptno));
            MeasuredDistance = measuredDistance;
            RelativeHorizontalAngle = relativeHorizontalAngle;
            RelativeVerticalAngle = relativeVerticalAngle;
        }

        public string PointNumber { get; }

        public double MeasuredDistance { get; }

        public Angle RelativeHorizontalAngle { get; }

        public Angle RelativeVerticalAngle { get; }

        public override string ToString()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "'{0}' d={1,6:F3}m ha={2,5:+0.0;-0.0}° va={3,5:+0.0;-0.0}°",
                PointNumber, MeasuredDistance, RelativeHorizontalAngle.Deg, RelativeVerticalAngle.Deg);
        }
    }
}
