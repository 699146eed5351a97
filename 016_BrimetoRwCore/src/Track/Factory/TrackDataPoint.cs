/*
 * Input point for building a track: planar coordinates and elevation, with the inclination, gauge
 * and reference-rail sides at that point. All properties are set only by the constructor. GetPoint
 * returns a new Point3D built from easting, northing and elevation.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Factory
{
    public class TrackDataPoint
    {
        public TrackDataPoint(double easting, double northing, double elevation, double inclination, double gauge, Side heightReferenceRail, Side positionReferenceRail)
        {
            Easting = easting;
            Northing = northing;
            Elevation = elevation;
            Inclination = inclination;
            Gauge = gauge;
            HeightReferenceRail = heightReferenceRail;
            PositionReferenceRail = positionReferenceRail;
        }

        public TrackDataPoint(double easting, double northing, double elevation, double inclination, double gauge)
            : this(easting, northing, elevation, inclination, gauge, Side.Unknown, Side.Unknown)
        {
        }

        public double Easting { get; private set; }

        public double Northing { get; private set; }

        public double Elevation { get; private set; }

        public double Inclination { get; private set; }

        public double Gauge { get; private set; }

        public Side HeightReferenceRail { get; private set; }

        public Side PositionReferenceRail { get; private set; }

        public Point3D GetPoint()
        {
            return new Point3D(Easting, Northing, Elevation);
        }

        /// <summary>
        /// The text shows the height reference side with markers: "_" before and "^" after for
        /// Left, the reverse for Right, and "?" on both ends otherwise. Gauge is shown in
        /// millimetres and inclination in degrees with an explicit sign, in the invariant culture.
        /// For example, gauge 1.435 with inclination 0 reads "g = 1435mm, i =  0.0°".
        /// </summary>
        public override string ToString()
        {
            switch (HeightReferenceRail)
            {
                case Side.Left:
                    return string.Format(CultureInfo.InvariantCulture, "_ g = {0:F0}mm, i = {1:+0.0;-0.0; 0.0}° ref=[{2},{3},{4}] ^", Gauge * 1000.0, Inclination * 180.0 / Math.PI, Easting, Northing, Elevation);

                case Side.Right:
                    return string.Format(CultureInfo.InvariantCulture, "^ g = {0:F0}mm, i = {1:+0.0;-0.0; 0.0}° ref=[{2},{3},{4}]  _", Gauge * 1000.0, Inclination * 180.0 / Math.PI, Easting, Northing, Elevation);

                default:
                    return string.Format(CultureInfo.InvariantCulture, "? g = {0:F0}mm, i = {1:+0.0;-0.0; 0.0}° ref=[{2},{3},{4}]  ?", Gauge * 1000.0, Inclination * 180.0 / Math.PI, Easting, Northing, Elevation);
            }
        }
    }
}
