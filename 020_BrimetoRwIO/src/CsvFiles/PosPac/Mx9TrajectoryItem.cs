/*
 * Holds one trajectory sample: time, easting, northing, elevation and roll, with roll in radians
 * as supplied by the reader. ToTrackDataPoint turns a sample into a track data point with no
 * reference sides. It negates roll to get the counter-clockwise inclination and can shift the
 * position and inclination by offsets.
 */
using System.Globalization;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.CsvFiles.PosPac
{
    public sealed class Mx9TrajectoryItem
    {
        internal Mx9TrajectoryItem(double time, double easting, double northing, double elevation, double roll) {
            Time      = time;
            Easting   = easting;
            Northing  = northing;
            Elevation = elevation;
            Roll      = roll;
        }

        public double Time      { get; }
        public double Easting   { get; }
        public double Northing  { get; }
        public double Elevation { get; }
        public double Roll      { get; }

        public Point3D Point => new Point3D(Easting, Northing, Elevation);

        public TrackDataPoint ToTrackDataPoint(double gauge) {
            var x = Easting;
            var y = Northing;
            var z = Elevation;
            // Roll is negated because the track point takes a counter-clockwise inclination.
            return ToTrackDataPoint(x, y, z, -Roll, gauge);
        }

        public TrackDataPoint ToTrackDataPoint(double gauge, Vector3D offset, Angle rollOffset) {
            var x = Easting + offset.X;
            var y = Northing + offset.Y;
            var z = Elevation + offset.Z;
            // The offset vector is added to the position, and the roll offset is subtracted after
            // negation. For example, a roll of 0.010 rad with a 0.002 rad offset gives -0.012.
            return ToTrackDataPoint(x, y, z, -Roll - rollOffset.Rad, gauge);
        }

        private static TrackDataPoint ToTrackDataPoint(double x, double y, double z, double inclinationCcw, double gauge)
            => new TrackDataPoint(x, y, z, inclinationCcw, gauge, Side.None, Side.None);
            
        public override string ToString() => string.Format(NumberFormatInfo.InvariantInfo, "t={0:F3}s {1}", Time, Point);
    }

}
