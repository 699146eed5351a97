/*
 * Turns one split line of a complete-track table into a typed row, converting each column by its
 * unit. A row holds the left, centre and right rail points, cant, gauge, chainage and the
 * height-reference side. It also keeps the gauge and cant base of the whole import, so it can turn
 * cant into an inclination angle and hand a centre point to the track builder. Lines with the
 * wrong shape or unparsable numbers yield false rather than an exception, which lets the caller
 * skip headers and notes.
 */
using System.Globalization;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.Track.Factory
{
    internal class CompleteTrackDataRow
    {
        public const int Columns = 17; // i.e. fields per line of data

        public static bool TryParse(string[] line, Unit[] units, char decimalSeparator, double referenceGauge, double baseCant, out CompleteTrackDataRow row)
        {
            row = null;
            // Exactly 17 fields are expected, and one extra field is tolerated; any shorter or
            // longer line is rejected.
            if (line.Length < Columns || line.Length > (Columns+1))
            {
                return false;
            }

            for (int i = 0; i < line.Length; i++)
            {
                // Rewrites the caller's array in place so that the invariant-culture parse below
                // accepts the file's decimal separator; for example '1,435' becomes '1.435'.
                line[i] = line[i].Replace(decimalSeparator, '.');
            }

            // Column layout: 2-4 left x/y/z, 5-7 centre, 8-10 right, 11 cant, 12 gauge, 13
            // chainage, 16 height-reference flag; columns 0, 1, 14 and 15 are not read. The units
            // array must cover every index used here.
            if (!(TryParse(line, units, 2, out Point3D leftPoint) &&
                TryParse(line, units, 5, out Point3D centerPoint) &&
                TryParse(line, units, 8, out Point3D rightPoint) &&
                TryParse(line[11], units[11], out double cant) &&
                TryParse(line[12], units[12], out double gauge) &&
                TryParse(line[13], units[13], out double chainage) &&
                TryParse(line[16], units[16], out double heightReferenceRail)))
            {
                return false;
            }

            // Any value below 0.5 means left and everything else means right; for example 0 gives
            // Left and 1 gives Right.
            Side heightReference = heightReferenceRail < 0.5
                    ? Side.Left
                    : Side.Right;
            row = new CompleteTrackDataRow(leftPoint, centerPoint, rightPoint, cant, gauge, chainage, heightReference, referenceGauge, baseCant);
            return true;
        }

        private static bool TryParse(string[] columns, Unit[] units, int index, out Point3D point)
        {
            if (TryParse(columns[index], units[index], out double x) && TryParse(columns[index + 1], units[index + 1], out double y) && TryParse(columns[index + 2], units[index + 2], out double z))
            {
                point = new Point3D(x, y, z);
                return true;
            }
            point = Point3D.Undefined;
            return false;
        }

        private static bool TryParse(string str, Unit unit, out double value)
        {
            if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                // Values are divided by the unit's conversion factor; with a factor of 1000,
                // '1435' becomes 1.435.
                value /= unit.ConversionFactor();
                return true;
            }
            return false;
        }

        public CompleteTrackDataRow(Point3D left, Point3D center, Point3D right, double cant, double gauge, double chainage, Side heightReferenceRail, 
            double referenceGauge, double baseCant)
        {
            Left = left;
            Center = center;
            Right = right;
            Cant = cant;
            Gauge = gauge;
            Chainage = chainage;
            HeightReferenceRail = heightReferenceRail;
            ReferenceGauge = referenceGauge;
            BaseCant = baseCant;
        }

        public Point3D Left { get; }

        public Point3D Center { get; }

        public Point3D Right { get; }

        public double Cant { get; }

        public double Gauge { get; }

        public double Chainage { get; }

        public Side HeightReferenceRail { get; }

        public double ReferenceGauge { get; private set; }

        public double BaseCant { get; }

        /// <summary>
        /// Always the side opposite the height reference, and undefined when that side is
        /// undefined.
        /// </summary>
        public Side PositionReferenceRail
        {
            get
            {
                switch (HeightReferenceRail)
                {
                    case Side.Left:
                        return Side.Right;
                    case Side.Right:
                        return Side.Left;
                    default:
                        return Side.Undefined;
                }
            }
        }

        /// <summary>
        /// The angle is asin(cant / base), negated when the right rail is the height reference. For
        /// example, cant 0.15 with base 1.5 on the left gives asin(0.1) ≈ 0.1002 rad. A cant larger
        /// in size than the base makes Math.Asin return NaN.
        /// </summary>
        public double Inclination()
        {
            switch (HeightReferenceRail)
            {
                case Side.Left:
                    return System.Math.Asin(Cant / BaseCant);
                case Side.Right:
                    return System.Math.Asin(-Cant / BaseCant);
                default:
                    throw new System.InvalidOperationException("Height reference rail is unknown");
            }
        }

        public TrackDataPoint ConvertToTrackDataCenterPoint()
        {
            // The point is the midpoint of the left and right rails, not the parsed centre column:
            // left (0,0,0) and right (1.5,0,0.1) give (0.75,0,0.05). Chainage is not carried into
            // the point.
            Point3D middle = MiddleBetween(Left, Right);
            return new TrackDataPoint(middle.X, middle.Y, middle.Z, Inclination(), Gauge, HeightReferenceRail, PositionReferenceRail);
        }

        public override string ToString()
        {
            return $"{Left} {Center} {Right}, c={Cant}, g={Gauge}, s={Chainage}";
        }

        private static Point3D MiddleBetween(Point3D left, Point3D right)
        {
            return new Point3D((left.X + right.X) / 2, (left.Y + right.Y) / 2, (left.Z + right.Z) / 2);
        }
    }
}
