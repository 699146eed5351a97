/*
 * Holds one throw measured at a track chainage; throws are distances past the static bounds and
 * must not be negative.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Simulation
{
    internal readonly struct ThrowSimulationDataPoint
    {
        internal ThrowSimulationDataPoint(double localChainage, double displacement)
        {
            // ThrowSimulation clamps throws with Math.Max(0, …) and never stores the -1 failure
            // marker, so this check holds for its data.
            if (displacement < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(displacement), "displacement " + displacement);
            }

            LocalChainage = localChainage;
            Displacement = displacement;
        }

        internal double LocalChainage { get; }
        internal double Displacement { get; }

        public override string ToString()
        {
            // Shown in millimetres with a sign; for example, 0.0123 prints as "+12.3mm".
            return string.Format(
                NumberFormatInfo.InvariantInfo,
                "lc={0:F3}m throw {1:+0.0;-0.0}mm", LocalChainage,
                Displacement * 1000);
        }
    }
}
