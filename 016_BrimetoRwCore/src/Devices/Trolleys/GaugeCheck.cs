/*
 * Grades a measured track gauge against a reference gauge. The constructor derives four limits
 * from fixed tolerances, and State compares the measured value against them each time it is read.
 * The tolerances are asymmetric, so the OK band runs from 0.015 below to 0.030 above the
 * reference.
 */
namespace Brimeto.Rw.Core.Devices.Trolleys
{
    using System;
    using System.Globalization;

    public sealed class GaugeCheck
    {
        public const double LowerErrorTolerance = 0.025;
        public const double LowerWarningTolerance = 0.015;
        public const double UpperWarningTolerance = 0.030;
        public const double UpperErrorTolerance = 0.065;

        public double LowerErrorLimit { get; } // RefGauge - LowerErrorTolerance
        public double LowerWarningLimit { get; } // RefGauge - LowerWarningTolerance
        public double UpperWarningLimit { get; } // RefGauge + UpperWarningTolerance
        public double UpperErrorLimit { get; } // RefGauge + UpperErrorTolerance

        public double MeasuredGauge { get; }
        public double RefGauge { get; }

        public GaugeCheckState State
        {
            get
            {
                // Branches run from the lowest limit upward, so each branch relies on the earlier
                // ones having failed. For example, RefGauge 1.435 gives limits 1.410, 1.420, 1.465
                // and 1.500, so 1.415 and 1.470 are both Warning.
                if (MeasuredGauge < LowerErrorLimit) // Warning/problem - under min gauge (too narrow)
                    return GaugeCheckState.Error;
                if (MeasuredGauge < LowerWarningLimit)
                    return GaugeCheckState.Warning;
                // A value equal to a limit lands on the more lenient side.
                if ((MeasuredGauge >= LowerWarningLimit) && (MeasuredGauge <= UpperWarningLimit)) // OK/good
                    return GaugeCheckState.OK;
                if (MeasuredGauge <= UpperErrorLimit) // Warning/problem - over max gauge (too wide)
                    return GaugeCheckState.Warning;
                return GaugeCheckState.Error;
            }
        }

        public GaugeCheck(double measuredGauge, double refGauge)
        {
            // NaN is rejected because every comparison with it is false, which would make State
            // fall through to Error.
            if (double.IsNaN(measuredGauge) || double.IsInfinity(measuredGauge)) throw new ArgumentException("measuredGauge=" + measuredGauge, nameof(measuredGauge));
            if (double.IsNaN(refGauge) || double.IsInfinity(refGauge)) throw new ArgumentException("refGauge=" + refGauge, nameof(refGauge));
            MeasuredGauge = measuredGauge;
            RefGauge = refGauge;
            LowerErrorLimit = RefGauge - LowerErrorTolerance;
            LowerWarningLimit = RefGauge - LowerWarningTolerance;
            UpperWarningLimit = RefGauge + UpperWarningTolerance;
            UpperErrorLimit = RefGauge + UpperErrorTolerance;
        }

        public override string ToString()
        {
            // The invariant culture keeps a dot as the decimal separator whatever the machine
            // locale.
            return string.Format(NumberFormatInfo.InvariantInfo, "state {0} gauge {1:F3}m for ref={2:F3}m", State, MeasuredGauge, RefGauge);
        }

        public enum GaugeCheckState
        {
            OK = 1,
            Warning = 2,
            Error = 4,
        }
    }
}
