/*
 * Immutable inclination and gauge sample at a parametric location. ToString converts inclination
 * from radians to degrees and gauge from metres to millimetres. It passes no format provider, so
 * it uses the current culture.
 */
using System;

namespace Brimeto.Rw.Core.Track.Factory
{
    public readonly struct InclinationAndGauge
    {
        public readonly double ParametricLocation;
        public readonly double Inclination;
        public readonly double Gauge;

        public InclinationAndGauge(double parametricLocation, double inclination, double gauge)
        {
            ParametricLocation = parametricLocation;
            Inclination = inclination;
            Gauge = gauge;
        }

        public override string ToString()
        {
            return string.Format("{0:F5}: {1:F2}° g={2:F0}mm", ParametricLocation, Inclination * 180.0 / Math.PI, Gauge * 1000.0);
        }
    }
}
