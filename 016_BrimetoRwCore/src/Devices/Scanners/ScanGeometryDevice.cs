/*
 * Holds the mounting geometry of one scanner as a serializable data contract: its type, serial
 * number, Dq/Ds/Dh offsets, three rotations, and a calibration date with X/Y/Z calibration values.
 * A device built without calibration is completed through ApplyCalibration from a calibrated
 * device with a matching serial number. IsCalibrated decides whether that calibration is present.
 * IsSimilarTo compares identity and mounting while ignoring calibration, whereas Equals also
 * requires the calibration values to agree. Clone copies every property into a new instance.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using Brimeto.Rw.Core.VectorMath;
using static System.Globalization.CultureInfo;
using static System.Math;
using static System.StringComparison;

namespace Brimeto.Rw.Core.Devices.Scanners
{
    /// <summary>
    /// Members marked EmitDefaultValue = false are left out of the output when they hold their
    /// default. A zero rotation, id 0 or a default calibration date is therefore written as nothing
    /// and read back as that default.
    /// </summary>
    [DataContract(Namespace = "urn:Brimeto.Rw.Core")]
    public sealed class ScanGeometryDevice : IEquatable<ScanGeometryDevice>, ICloneable
    {
        [DataMember(Name = "DeviceId", IsRequired = false, EmitDefaultValue = false)]
        public int DeviceId { get; set; }

        [DataMember(Name = "ConfigName", IsRequired = false, EmitDefaultValue = false)]
        public string ConfigName { get; set; }

        [DataMember(Name = "ScannerType")]
        public ScannerType ScannerType { get; set; }

        [DataMember(Name = "ScannerSerialNo")]
        public string ScannerSerialNo { get; set; }

        [DataMember(Name = "ScannerDq")]
        public double ScannerDq { get; set; }

        [DataMember(Name = "ScannerDs")]
        public double ScannerDs { get; set; }

        [DataMember(Name = "ScannerDh")]
        public double ScannerDh { get; set; }

        [DataMember(Name = "ScannerRotationX", EmitDefaultValue = false)]
        public double ScannerRotationX { get; set; }

        [DataMember(Name = "ScannerRotationY", EmitDefaultValue = false)]
        public double ScannerRotationY { get; set; }

        [DataMember(Name = "ScannerRotationZ", EmitDefaultValue = false)]
        public double ScannerRotationZ { get; set; }

        [DataMember(Name = "ScannerCalibrationDate", EmitDefaultValue = false)]
        public DateTime ScannerCalibrationDate { get; set; }

        [DataMember(Name = "ScannerCalibrationX", EmitDefaultValue = false)]
        public double ScannerCalibrationX { get; set; }

        [DataMember(Name = "ScannerCalibrationY", EmitDefaultValue = false)]
        public double ScannerCalibrationY { get; set; }

        [DataMember(Name = "ScannerCalibrationZ", EmitDefaultValue = false)]
        public double ScannerCalibrationZ { get; set; }

        public bool IsCalibrated()
        {
            // Both the default DateTime and any date in or before the cutoff year count as not
            // calibrated, so an early placeholder date is not taken as a calibration.
            var date = ScannerCalibrationDate;
            return date != default && date.Year > 2000;
        }

        public void ApplyCalibration(ScanGeometryDevice calibrated)
        {
            if (calibrated == null)
                throw new ArgumentNullException(nameof(calibrated));
            // The source must itself be calibrated; otherwise its ToString text becomes the
            // exception message.
            if (!calibrated.IsCalibrated())
                throw new ArgumentException(calibrated.ToString());
            // A device without a serial number adopts the source's serial. Otherwise the two must
            // match exactly, so a null serial on the source while this one is set also throws. The
            // check runs before any copy, so a mismatch leaves this device unchanged.
            if (ScannerSerialNo == null)
                ScannerSerialNo = calibrated.ScannerSerialNo;
            else if (ScannerSerialNo != calibrated.ScannerSerialNo)
                throw new InvalidOperationException($"SN {ScannerSerialNo} != {calibrated.ScannerSerialNo}");
            // Only the calibration date and X/Y/Z are copied; the type, offsets and rotations stay
            // as they were.
            ScannerCalibrationDate = calibrated.ScannerCalibrationDate;
            ScannerCalibrationX = calibrated.ScannerCalibrationX;
            ScannerCalibrationY = calibrated.ScannerCalibrationY;
            ScannerCalibrationZ = calibrated.ScannerCalibrationZ;
        }

        internal Vector3D VecScanner()
        {
            // Packs the offsets into the vector's three components in Dq, Ds, Dh order.
            return new Vector3D(ScannerDq, ScannerDs, ScannerDh);
        }

        internal bool IsPerpendicularMounting(double tolerance)
        {
            // Rotation Y is not checked, so a device turned only about Y still counts. The
            // Bottom90 template, with Y at 180 degrees and X, Z and calibration Z at zero, returns
            // true for any positive tolerance; Top80 fails on its Z rotation. The rotations are
            // compared exactly rather than against the tolerance, and a tolerance of zero or less
            // always gives false.
            return Math.Abs(ScannerCalibrationZ) < tolerance && ScannerRotationX.Equals(0d)
                                                             && ScannerRotationZ.Equals(0d);
        }

        public bool IsSimilarTo(ScanGeometryDevice other, bool ignoreConfiguration = false)
        {
            // Compares identity, type, offsets and rotations with exact double equality and
            // ignores calibration. A missing serial on either side is accepted, so a template
            // without a serial is similar to the same mounting that has one.
            return other != null
                && DeviceId == other.DeviceId
                && (ignoreConfiguration || ConfigName == other.ConfigName)
                && ScannerType == other.ScannerType
                && (ScannerSerialNo == null || other.ScannerSerialNo == null || ScannerSerialNo == other.ScannerSerialNo)
                && ScannerDq.Equals(other.ScannerDq)
                && ScannerDs.Equals(other.ScannerDs)
                && ScannerDh.Equals(other.ScannerDh)
                && ScannerRotationX.Equals(other.ScannerRotationX)
                && ScannerRotationY.Equals(other.ScannerRotationY)
                && ScannerRotationZ.Equals(other.ScannerRotationZ);
        }

        public bool Equals(ScanGeometryDevice other)
        {
            // Unlike IsSimilarTo, this requires identical serial numbers (two nulls match) and an
            // agreeing calibration date and X/Y/Z.
            return other != null
                && ScannerSerialNo == other.ScannerSerialNo
                && ScannerType == other.ScannerType
                && ScannerRotationX.Equals(other.ScannerRotationX)
                && ScannerRotationY.Equals(other.ScannerRotationY)
                && ScannerRotationZ.Equals(other.ScannerRotationZ)
                && DeviceId == other.DeviceId
                && string.Equals(ConfigName, other.ConfigName)
                && ScannerDq.Equals(other.ScannerDq)
                && ScannerDs.Equals(other.ScannerDs)
                && ScannerDh.Equals(other.ScannerDh)
                && ScannerCalibrationDate.Equals(other.ScannerCalibrationDate)
                && ScannerCalibrationX.Equals(other.ScannerCalibrationX)
                && ScannerCalibrationY.Equals(other.ScannerCalibrationY)
                && ScannerCalibrationZ.Equals(other.ScannerCalibrationZ);
        }

        public override bool Equals(object obj)
        {
            // The reference check only saves work; null or an object of another type fails the
            // as-cast and compares false.
            if (ReferenceEquals(this, obj))
                return true;
            return Equals(obj as ScanGeometryDevice);
        }

        public override int GetHashCode()
        {
            // Combines the fields with a multiply-by-397-and-xor chain; the string and date fields
            // go through GetPersistentHashCode rather than GetHashCode.
            return (((((((((((((int)ScannerType * 397 ^ DeviceId)
                                    * 397 ^ ConfigName.GetPersistentHashCode())
                                    * 397 ^ ScannerSerialNo.GetPersistentHashCode())
                                    * 397 ^ ScannerDq.GetHashCode())
                                   * 397 ^ ScannerDs.GetHashCode())
                                  * 397 ^ ScannerDh.GetHashCode())
                                 * 397 ^ ScannerRotationX.GetHashCode())
                                * 397 ^ ScannerRotationY.GetHashCode())
                               * 397 ^ ScannerRotationZ.GetHashCode())
                              * 397 ^ ScannerCalibrationDate.GetPersistentHashCode())
                             * 397 ^ ScannerCalibrationX.GetHashCode())
                            * 397 ^ ScannerCalibrationY.GetHashCode())
                           * 397 ^ ScannerCalibrationZ.GetHashCode();
        }

        public object Clone()
        {
            // Every property is copied. Strings are immutable, so sharing them still leaves the
            // clone independent of this instance.
            var device = new ScanGeometryDevice
            {
                DeviceId = DeviceId,
                ConfigName = ConfigName,
                ScannerType = ScannerType,
                ScannerSerialNo = ScannerSerialNo,
                ScannerDq = ScannerDq,
                ScannerDs = ScannerDs,
                ScannerDh = ScannerDh,
                ScannerRotationX = ScannerRotationX,
                ScannerRotationY = ScannerRotationY,
                ScannerRotationZ = ScannerRotationZ,
                ScannerCalibrationDate = ScannerCalibrationDate,
                ScannerCalibrationX = ScannerCalibrationX,
                ScannerCalibrationY = ScannerCalibrationY,
                ScannerCalibrationZ = ScannerCalibrationZ
            };
            return device;
        }

        /// <summary>
        /// Produces text such as "&lt;type&gt; #1 'Bottom90' SN=?" for a template with no serial,
        /// and a missing name also prints as "?". The calibration date is appended in the universal
        /// sortable (u) format only when IsCalibrated holds.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(ScannerType.ToString());
            sb.Append(' ');
            sb.Append('#');
            sb.Append(DeviceId);
            sb.Append(' ');
            sb.Append('\'');
            sb.Append(ConfigName ?? "?");
            sb.Append('\'');
            sb.Append($" SN={ScannerSerialNo ?? "?"}");
            if (IsCalibrated())
            {
                sb.Append(" calibrated ");
                sb.Append($"{ScannerCalibrationDate:u}");
            }
            return sb.ToString();
        }
    }
}
