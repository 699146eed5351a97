/*
 * One GNSS position fix: the coordinate, its horizontal and vertical standard deviation, the
 * number of epochs averaged into it and the recording time. Undefined has an undefined position.
 */
using System;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss
{
    public readonly struct GpsPoint
    {
        public static readonly GpsPoint Undefined = new GpsPoint(Point3D.Undefined, double.NaN, double.NaN, 0, default(DateTime));

        public GpsPoint(Point3D position, double deviationHorizontal, double deviationVertical, int averagedPoints, DateTime time)
        {
            Position = position;
            DeviationHorizontal = deviationHorizontal;
            DeviationVertical = deviationVertical;
            AveragedPoints = averagedPoints;
            Time = time;
        }

        public Point3D Position { get; }

        public double DeviationHorizontal { get; }

        public double DeviationVertical { get; }

        /// <summary>
        /// Number of epochs averaged into this position
        /// </summary>
        public int AveragedPoints { get; }

        public DateTime Time { get; }

        public bool IsUndefined() => Position.IsUndefined;
    }
}
