/*
 * Mirrors the native scan-information record, filled in one call by `TZF_GetScanInformation`.
 * Sequential layout means the field order and sizes must match the native struct exactly. Arrays
 * and strings are marshalled inline at fixed lengths, and the tilt enum is long-backed to occupy a
 * 64-bit field. `ToString` summarises the instrument and the scan extent on two lines.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Brimeto.Rw.Plugins.CaldeBex.Extern.Types
{
    /// <summary>Struct parsed from unmanaged <c>TZF_GetScanInformation</c>.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TzfScanInformation
    {
        /// <summary>
        /// Used by `Tzf64BitApi` as the number of points per scan line.
        /// </summary>
        public long ScanRowCount;
        /// <summary>
        /// Used by `Tzf64BitApi` as the number of scan lines.
        /// </summary>
        public long ScanColumnCount;

        public float VerticalStartAngle;
        public float HorizontalStartAngle;
        public float VerticalStep;
        public float HorizontalStep;

        public long ValidPointCount;
        public long ScanContainsColorInformation;

        /// <summary>
        /// Twelve doubles stored inline in the struct; the marshaller requires the exact length
        /// here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] RegistrationInformation;

        /// <summary>
        /// Each string occupies a fixed 512-character slot inline, and the marshaller reads it up
        /// to the first terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string StartScanDateTime;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string EndScanDateTime;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string InstrumentName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string InstrumentSerial;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string InstrumentFirmwareVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string InstrumentOperatorName;

        public float StartTemperature;
        public float EndTemperature;
        /// <summary>
        /// Declared as a long-backed enum so that it takes the same eight bytes as the native
        /// field.
        /// </summary>
        public TiltCompensation TiltCompensationStatus;
        public long CacheScanLineWidth;

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0} (firmware:{1} serial:{2} operator:{3})",
                InstrumentName,
                InstrumentFirmwareVersion,
                InstrumentSerial,
                InstrumentOperatorName);
            sb.AppendLine();
            // The second line prints rows before columns, for example "Rows*Columns 2000x5000".
            sb.AppendFormat("Rows*Columns {0}x{1} Date {2} -> {3}",
                ScanRowCount,
                ScanColumnCount,
                StartScanDateTime,
                EndScanDateTime);
            return sb.ToString();
        }

        public enum TiltCompensation : long
        {
            /// <summary>
            /// Values run from 0 in declared order, so reordering these members changes how native
            /// values are read.
            /// </summary>
            TzfTiltMeasuredAppliedOnPoints,
            TzfTiltMeasuredButNotApplied,
            TzfTiltNotAvailable,
            TzfTiltMeasuredAppliedOnFrame,
            TzfTiltNotReliableAppliedOnFrame
        }

    }
}
