/*
 * Holds one survey measurement: the measured point plus the inclination and gauge read there. The
 * two shorter constructors leave the readings as NaN, so callers can tell which readings were
 * never supplied.
 */
using System;

namespace ASTCalc
{
    public class Measurement
    {
        /// <summary>
        /// Leaves the point null, so code reading MeasuredPoint from a default instance must handle
        /// null.
        /// </summary>
        public Measurement()
        {
            MeasuredPoint = null;
            Inclination = Double.NaN;
            Gauge = Double.NaN;
        }
        public Measurement(AIPoint point, double inc, double gauge)
        {
            MeasuredPoint = point;
            Inclination = inc;
            Gauge = gauge;
        }
        /// <summary>
        /// Only the point is known; inclination and gauge stay NaN.
        /// </summary>
        public Measurement(AIPoint point)
        {
            MeasuredPoint = point;
            Inclination = Double.NaN;
            Gauge = Double.NaN;
        }

        /// <summary>
        /// Gemessener Pkt.
        /// </summary>
        public AIPoint MeasuredPoint { get; set; }
        /// <summary>
        /// Inkl. am gemessenen Pkt.
        /// </summary>
        public double Inclination { get; set; }
        /// <summary>
        /// Spurweite
        /// </summary>
        public double Gauge { get; set; }

    }
}
