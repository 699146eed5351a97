/*
 * Declares the managed face of a COM scan object. Every member is an extern call that the runtime
 * forwards to the COM object, so no managed logic runs here. A host can set a license string
 * through the IiQScanObjIf interface, then call load and unload and read data back. Most methods
 * return an int and deliver their data through out parameters that the COM side fills: grid size,
 * point coordinates, orientation, date, hardware, calibration and sensor readings. setHardwareInfo
 * and placeScan send data or commands the other way.
 */
namespace IQOPENLib
{
    /// <summary>
    /// ComImport with the GUID makes creating this class activate the COM coclass instead of
    /// building a managed object. The event-source string lists interface names separated by null
    /// characters and closed by a double null, which is the format this attribute reads.
    /// ClassInterfaceType.None means no class interface is generated, so the implemented interfaces
    /// are the contract.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("147F512A-AC1E-472E-B04F-501963FF04F5")]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("IQOPENLib._IiQScanObjIfEvents\0\0")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(6)))]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class iQScanObjIfClass : IiQLicensedInterfaceIf, iQScanObjIf, _IiQScanObjIfEvents_Event, IiQScanObjIf
    {
        /// <summary>
        /// The same licence string as seen through the licensed-object interface that every SDK
        /// object shares (the caller sets it there right after creation).
        /// </summary>
        extern string IiQLicensedInterfaceIf.License
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// This is an explicit implementation and is not virtual, so the license is reachable only
        /// through a reference typed as IiQScanObjIf. The value crosses to and from the COM object
        /// as a BSTR.
        /// </summary>
        extern string IiQScanObjIf.License
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // The In marshaling means the string is only sent into the COM object for the call and
            // nothing is copied back.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Unlike most members, the two grid-size methods hand back their value directly as the int
        /// result rather than through out parameters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getNumRows();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getNumCols();
        /// <summary>
        /// The COM side writes the three out coordinates, so callers need no starting values.
        /// globalTrafo is input only; the same flag appears on getOrientation and on the sphere
        /// object's getPosition.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getPosition([System.Runtime.InteropServices.OutAttribute()] out double x, [System.Runtime.InteropServices.OutAttribute()] out double y, [System.Runtime.InteropServices.OutAttribute()] out double z, [System.Runtime.InteropServices.InAttribute()] bool globalTrafo);
        /// <summary>
        /// Writes four doubles in the order x, y, z, angle. angle is the last out argument, placed
        /// before the input flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getOrientation([System.Runtime.InteropServices.OutAttribute()] out double x, [System.Runtime.InteropServices.OutAttribute()] out double y, [System.Runtime.InteropServices.OutAttribute()] out double z, [System.Runtime.InteropServices.OutAttribute()] out double angle, [System.Runtime.InteropServices.InAttribute()] bool globalTrafo);
        /// <summary>
        /// Takes a row and column as inputs and writes three doubles and an int refl.
        /// getScanPointPolar takes the same row and col but writes phi, theta and dist instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getScanPointCartGlobal([System.Runtime.InteropServices.InAttribute()] int row, [System.Runtime.InteropServices.InAttribute()] int col, [System.Runtime.InteropServices.OutAttribute()] out double x, [System.Runtime.InteropServices.OutAttribute()] out double y, [System.Runtime.InteropServices.OutAttribute()] out double z, [System.Runtime.InteropServices.OutAttribute()] out int refl);
        /// <summary>
        /// Seven separate int outs run from year down to milliseconds in that order, so a caller
        /// assembling a timestamp must keep the positions straight.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getDate([System.Runtime.InteropServices.OutAttribute()] out int scanYear, [System.Runtime.InteropServices.OutAttribute()] out int scanMonth, [System.Runtime.InteropServices.OutAttribute()] out int scanDay, [System.Runtime.InteropServices.OutAttribute()] out int scanHour, [System.Runtime.InteropServices.OutAttribute()] out int scanMin, [System.Runtime.InteropServices.OutAttribute()] out int scanSec, [System.Runtime.InteropServices.OutAttribute()] out int scanMSec);
        /// <summary>
        /// Four BSTR outs are turned into managed strings, followed by hwRange as a double. The
        /// field order matches setHardwareInfo, so values read here can be passed back there in the
        /// same positions.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getHardwareInfo([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.OutAttribute()] out string hwID, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.OutAttribute()] out string hwType, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.OutAttribute()] out string hwSerial, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.OutAttribute()] out string hwInfo, [System.Runtime.InteropServices.OutAttribute()] out double hwRange);
        /// <summary>
        /// This method and getLoadState take no arguments and return their int directly.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getException();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getLoadState();
        /// <summary>
        /// load and unload take no arguments and report only through their int result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int load();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int unload();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getScanPointPolar([System.Runtime.InteropServices.InAttribute()] int row, [System.Runtime.InteropServices.InAttribute()] int col, [System.Runtime.InteropServices.OutAttribute()] out double phi, [System.Runtime.InteropServices.OutAttribute()] out double theta, [System.Runtime.InteropServices.OutAttribute()] out double dist, [System.Runtime.InteropServices.OutAttribute()] out int refl);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int placeScan();
        /// <summary>
        /// Sends the same five fields as getHardwareInfo in the same order, with each string
        /// marshaled as an input-only BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int setHardwareInfo([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.InAttribute()] string hwID, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.InAttribute()] string hwType, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.InAttribute()] string hwSerial, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.InAttribute()] string hwInfo, [System.Runtime.InteropServices.InAttribute()] double hwRange);
        /// <summary>
        /// Returns no int status. The COM interface pointer is wrapped by the runtime in a callable
        /// wrapper typed as the angles interface.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern IFAROScanAnglesIf getAnglesIf();
        /// <summary>
        /// The file name comes back as a BSTR that is converted to a managed string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getCalibFileName([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.OutAttribute()] out string fileName);
        /// <summary>
        /// Eleven double outs in a fixed order. All must be supplied, and since they share one
        /// type, a swapped pair still compiles.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getCalibInfo([System.Runtime.InteropServices.OutAttribute()] out double distOffset, [System.Runtime.InteropServices.OutAttribute()] out double distFactor, [System.Runtime.InteropServices.OutAttribute()] out double mirrorAdjustment, [System.Runtime.InteropServices.OutAttribute()] out double mirrorAxisAdjustment, [System.Runtime.InteropServices.OutAttribute()] out double horLaserAdjustment, [System.Runtime.InteropServices.OutAttribute()] out double vertLaserAdjustment, [System.Runtime.InteropServices.OutAttribute()] out double addtlAmplOffset, [System.Runtime.InteropServices.OutAttribute()] out double addtlAmplFactor, [System.Runtime.InteropServices.OutAttribute()] out double distCalibAngle, [System.Runtime.InteropServices.OutAttribute()] out double distCalibLength, [System.Runtime.InteropServices.OutAttribute()] out double triggerOffset);
        /// <summary>
        /// Writes col before row, the reverse of the row, col input order used by the point
        /// methods, and takes x, y and z as inputs after the outputs. Swapping the two int
        /// variables compiles without complaint.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getColRow([System.Runtime.InteropServices.OutAttribute()] out int col, [System.Runtime.InteropServices.OutAttribute()] out int row, [System.Runtime.InteropServices.InAttribute()] double x, [System.Runtime.InteropServices.InAttribute()] double y, [System.Runtime.InteropServices.InAttribute()] double z);
        /// <summary>
        /// The inclinometer and compass methods each write a three-component x, y, z triple.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getInclinometerAxis([System.Runtime.InteropServices.OutAttribute()] out double x, [System.Runtime.InteropServices.OutAttribute()] out double y, [System.Runtime.InteropServices.OutAttribute()] out double z);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getCompassAxis([System.Runtime.InteropServices.OutAttribute()] out double x, [System.Runtime.InteropServices.OutAttribute()] out double y, [System.Runtime.InteropServices.OutAttribute()] out double z);
        /// <summary>
        /// Writes a single double height through its out parameter.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getAltimeterHeight([System.Runtime.InteropServices.OutAttribute()] out double height);
    }
}
