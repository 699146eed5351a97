/*
 * Holds one measurement point of interest: its type, number, millisecond timestamp, code, raw
 * odometer count and inclination, plus the sides used as height and position reference. A point is
 * built from explicit values, from a stored MeasurementPoint with a separately supplied code, or
 * empty so that its properties can be set afterwards.
 */
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.IMU.Models.Measurements;

namespace Brimeto.Rw.Core.Devices.IMU.Processing
{
    public class IMUPointInfo
    {
        /// <summary>
        /// The reference sides are not parameters here and must be set through their properties.
        /// </summary>
        public IMUPointInfo(string pointNo, MeasurementPointType type, int timestampMs, string code, int odometerRaw, double inclination)
        {
            Type = type;
            PointNo = pointNo;
            TimestampMs = timestampMs;
            this.Code = code;
            OdometerRaw = odometerRaw;
            Inclination = inclination;
        }

        /// <summary>
        /// Copies the measurement's fields, but the code comes from the argument, not the
        /// measurement. HeightReference and PositionReference are left at the enum default.
        /// </summary>
        public IMUPointInfo(MeasurementPoint measurement, string code)
        {
            PointNo = measurement.PointNo;
            Type = measurement.Type;
            TimestampMs = measurement.TimestampMs;
            this.Code = code;
            OdometerRaw = measurement.OdometerRaw;
            Inclination = measurement.Inclination;
        }

        /// <summary>
        /// Every property keeps its default until it is set, so PointNo and Code start as null.
        /// </summary>
        public IMUPointInfo()
        { }

        public MeasurementPointType Type { get; set; }

        public string PointNo { get; set; }

        public int TimestampMs { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// Raw value from the odometer counter
        /// Quote from Django-sources (file nref.rawsegment.py):
        /// IMU_ODO_COUNTER_MAX is a calibration parameter that is constant for each ODC-RL unit.It is about
        /// 15(6-8) digits less than the maximum possible uint32 value and has the simple purpose of preventing circa
        /// 200.000.000 increments (15 hours of measurement) before a segment reset might occur.
        /// This parameter is equivalent to the IMU_ references given in the respective user manual. This parameter probably
        /// will be set to UINT32_MAX - 1.0e6f in the not-too-far future, it is below this threshold right now.
        /// </summary>
        public int OdometerRaw { get; set; }

        /// <summary>
        /// Inclination slope at the measurement point as reported by the IMU-ODO instrument, in [rad]
        /// </summary>
        public double Inclination { get; set; }

        /// <summary>
        /// Height reference for this measurement point according to the holder-type.
        /// Holder reference points will be stored as ``RIGHT``, ``LOCHOLD (lochdorn)`` or ``PROBE``
        /// </summary>
        public Side HeightReference { get; set; }

        /// <summary>
        /// Position reference for this measurement point according to the holder-type.
        /// Holder reference points will be stored as ``RIGHT``, ``LOCHOLD (lochdorn)`` or ``PROBE``
        /// </summary>
        public Side PositionReference { get; set; }

        public override string ToString()
        {
            // The reference sides are printed only when at least one of them differs from
            // Side.Undefined. A point with both sides Undefined prints only its type, quoted
            // number and code.
            if (this.HeightReference != Side.Undefined || this.PositionReference != Side.Undefined)
            {
                return $"{Type} '{PointNo}' {Code} (HeightRef {HeightReference}, PosRef {PositionReference})";
            }
            else
            {
                return $"{Type} '{PointNo}' {Code}";
            }
        }
    }
}
