/*
 * Declares the COM interface through which managed code drives a remote laser scanner: properties
 * hold the scan area (vertical and horizontal angle limits), grid size, resolution, file naming,
 * storage and rate, and methods start, record, pause and stop scans, move the head, and read
 * status, angles, raw points, error messages, attributes and version data. Every member forwards
 * into the registered COM object through the runtime-callable wrapper, so no managed body runs.
 * Because members carry no PreserveSig, a failing HRESULT is raised as a COMException, and each
 * declared return value is the separate out-retval. Status results come back as ints or bools
 * whose meaning is set entirely by the COM side. Several members form pairs that share state held
 * by that object, such as a request call and a flag or value read afterwards.
 */
namespace LSSDKLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using IQOPENLib;
    
    
    /// <summary>
    /// Enum passed by value across the COM boundary as its underlying integer, so the explicit
    /// numbers must match the unmanaged enumeration exactly; reading RemoteScanAccess and getting 1
    /// maps to RSADisabled, and a number outside 0..2 still casts to this type without error.
    /// </summary>
    public enum RemoteScanAccessStatus {
        
        RSAEnabled = 0,
        
        RSADisabled = 1,
        
        RSAUnknown = 2,
    }
    
    /// <summary>
    /// ComImport tells the runtime the implementation lives in a COM object; the Guid is the
    /// interface ID requested through QueryInterface when a wrapper is cast to this type, so
    /// changing it makes that cast fail with InvalidCastException.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("3521B4F6-8491-4D18-8032-D103CA2E7B0D")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IiQScanOpInterf : LSSDKLib.IScanCtrlSDK {
        
        /// <summary>
        /// DispId 1024 sits far from the 1..106 range of the other members but is shared by the
        /// getter and setter, as COM property get and put use one dispatch ID.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1024)]
        string License {
            [System.Runtime.InteropServices.DispIdAttribute(1024)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(1024)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Read-only snapshot taken at each access; polling it repeatedly makes a fresh COM call
        /// every time, and getScanProgress exposes a similar reading through an out parameter plus
        /// a separate int result.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int ScanProgress {
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Returns an int produced by the COM object; a failing HRESULT never reaches this value
        /// because it is thrown as a COMException first.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int startScan();
        
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int stopScan();
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int shutDown();
        
        /// <summary>
        /// Read and write as a BSTR, like License; an empty or null managed string is still
        /// marshaled and passed through, and any check is made on the COM side.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        string ScannerIP {
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(5)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Property form of the connection state as a bool; isConnected offers the same kind of
        /// query but returns an int, so the two are read through different types.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        bool Connected {
            [System.Runtime.InteropServices.DispIdAttribute(7)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Takes no arguments, so whatever it connects to comes from state already set on the
        /// object, such as ScannerIP.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int connect();
        
        /// <summary>
        /// Enum-typed property; ScanMode crosses the boundary as its underlying integer, just like
        /// RemoteScanAccessStatus.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        LSSDKLib.ScanMode ScanMode {
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(9)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// The four angle limits are independent doubles with separate setters; nothing here keeps
        /// Min below Max, so any such check happens in the COM object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        double VerticalAngleMin {
            [System.Runtime.InteropServices.DispIdAttribute(10)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(10)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        double VerticalAngleMax {
            [System.Runtime.InteropServices.DispIdAttribute(11)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(11)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        double HorizontalAngleMin {
            [System.Runtime.InteropServices.DispIdAttribute(12)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(12)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        double HorizontalAngleMax {
            [System.Runtime.InteropServices.DispIdAttribute(13)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(13)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Settable, while NumRows is read-only, so the row count is produced by the COM object
        /// rather than supplied by callers.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        int NumCols {
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(14)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        int NumRows {
            [System.Runtime.InteropServices.DispIdAttribute(15)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Plain int property; no range is enforced on the managed side, so any int is passed
        /// through unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        int Resolution {
            [System.Runtime.InteropServices.DispIdAttribute(16)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(16)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// ScanBaseName and ScanFileNumber are separate properties, each set with its own COM call.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        string ScanBaseName {
            [System.Runtime.InteropServices.DispIdAttribute(17)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(17)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        int ScanFileNumber {
            [System.Runtime.InteropServices.DispIdAttribute(18)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(18)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Parameterless call returning an int; it acts only on values already held by the COM
        /// object, so property setters called before it supply whatever it works with.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int syncParam();
        
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        int NoiseCompression {
            [System.Runtime.InteropServices.DispIdAttribute(20)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(20)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Paired with ReceivedScannerAngles and HorizontalAngle: this call's int result is
        /// returned separately from the flag, which is read later through its own getter.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int requestScannerAngles();
        
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        bool ReceivedScannerAngles {
            [System.Runtime.InteropServices.DispIdAttribute(22)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Read-only double; nothing declared here ties its value to the ReceivedScannerAngles
        /// flag, so callers that want them consistent must read them in their own order.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        double HorizontalAngle {
            [System.Runtime.InteropServices.DispIdAttribute(23)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The target angle goes in by value as a double; the int result comes from the COM object,
        /// and moveToVerticalAngle follows the same shape for the other axis.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int moveToHorizontalAngle([System.Runtime.InteropServices.InAttribute()] double angle);
        
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        int ScanTime {
            [System.Runtime.InteropServices.DispIdAttribute(25)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Indexed lookup paired with NumberExceptions and getExceptionCode: the same index selects
        /// a message here and a code there, and the count bounds which indexes are meaningful.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string getExceptionMsg([System.Runtime.InteropServices.InAttribute()] int index);
        
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        int NumberExceptions {
            [System.Runtime.InteropServices.DispIdAttribute(27)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Affects what NumberExceptions, getExceptionMsg and getExceptionCode report afterwards,
        /// since all of them read the list this call acts on.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int clearExceptions();
        
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getExceptionCode([System.Runtime.InteropServices.InAttribute()] int index);
        
        /// <summary>
        /// StorageMode and RemoteScanStoragePath are separate properties, so setting one never
        /// changes the other on the managed side.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        LSSDKLib.StorageMode StorageMode {
            [System.Runtime.InteropServices.DispIdAttribute(30)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(30)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        string RemoteScanStoragePath {
            [System.Runtime.InteropServices.DispIdAttribute(31)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(31)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(32)]
        int MeasurementRate {
            [System.Runtime.InteropServices.DispIdAttribute(32)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(32)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Crosses as the underlying integer of RemoteScanAccessStatus; see that enum for the 0, 1
        /// and 2 mapping.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(90)]
        LSSDKLib.RemoteScanAccessStatus RemoteScanAccess {
            [System.Runtime.InteropServices.DispIdAttribute(90)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(90)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Plain int with no managed-side bounds; zero or negative values are passed through as
        /// given.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(98)]
        int SplitAfterLines {
            [System.Runtime.InteropServices.DispIdAttribute(98)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(98)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// DispIds 102, 103 and 104 are declared before 50 through 73; since vtable slots follow
        /// declaration order, moving any of these members would shift every later slot and call the
        /// wrong native method.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(102)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int recordScan();
        
        [System.Runtime.InteropServices.DispIdAttribute(103)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int pauseScan();
        
        /// <summary>
        /// The status arrives through an out parameter as a HelicalRecordingStatus enum, while the
        /// int result is a separate value.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(104)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int inquireRecordingStatus(out LSSDKLib.HelicalRecordingStatus status);
        
        /// <summary>
        /// Status is an untyped int through an out parameter; getRecordStatus and setRecordStatus
        /// use plain ints too, so no enum constrains the values.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(50)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getScannerStatus(out int status);
        
        [System.Runtime.InteropServices.DispIdAttribute(51)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getRecordStatus(out int status);
        
        [System.Runtime.InteropServices.DispIdAttribute(52)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int setRecordStatus([System.Runtime.InteropServices.InAttribute()] int status);
        
        [System.Runtime.InteropServices.DispIdAttribute(53)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int isConnected();
        
        /// <summary>
        /// Out BSTR: the marshaler copies the returned native string into pathName and frees it; if
        /// the COM side returns a null BSTR, pathName is null.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(55)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getScanPathName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string pathName);
        
        [System.Runtime.InteropServices.DispIdAttribute(56)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int setScanImageWidth([System.Runtime.InteropServices.InAttribute()] int width);
        
        [System.Runtime.InteropServices.DispIdAttribute(57)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getScanImagePath([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string path);
        
        [System.Runtime.InteropServices.DispIdAttribute(58)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getScanProgress(out int percent);
        
        [System.Runtime.InteropServices.DispIdAttribute(59)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getTriggerResolution(out int triggerMode);
        
        /// <summary>
        /// Passes triggerMode by reference, unlike the by-value setters; a caller must supply an
        /// assignable variable, and getTriggerResolution reads the value through an out parameter.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(60)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int setTriggerResolution([System.Runtime.InteropServices.InAttribute()] ref int triggerMode);
        
        /// <summary>
        /// The generic attribute accessors come in three typed get/set pairs (real, int, string),
        /// all addressed by a BSTR name, so a wrong name fails only at run time in the COM object,
        /// never at compile time.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getRealAttr([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, out double value);
        
        [System.Runtime.InteropServices.DispIdAttribute(62)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int setRealAttr([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, [System.Runtime.InteropServices.InAttribute()] double value);
        
        [System.Runtime.InteropServices.DispIdAttribute(63)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getIntAttr([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, out int value);
        
        [System.Runtime.InteropServices.DispIdAttribute(64)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int setIntAttr([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, [System.Runtime.InteropServices.InAttribute()] int value);
        
        /// <summary>
        /// Both the name and the out value are BSTRs; the name is copied in for the call, and the
        /// result is copied out and freed by the marshaler.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(65)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getStrAttr([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string value);
        
        [System.Runtime.InteropServices.DispIdAttribute(66)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int setStrAttr([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string value);
        
        /// <summary>
        /// Parameterless int call, like syncParam; it works only on state held by the COM object,
        /// such as values set through the attribute setters or properties.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(67)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int writeParam();
        
        /// <summary>
        /// One distance through a single out double; getEyeSafetyDistance returns two (axial and
        /// radial), so callers choose by how many values they need.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(68)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getEyeSafetyDist(out double distance);
        
        [System.Runtime.InteropServices.DispIdAttribute(69)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int completeScanArea();
        
        [System.Runtime.InteropServices.DispIdAttribute(70)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int cameraRun();
        
        [System.Runtime.InteropServices.DispIdAttribute(71)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int isWaitingForCameraRun();
        
        /// <summary>
        /// Returns an interface pointer marshaled as a runtime-callable wrapper of IiQObjectIf; the
        /// wrapper holds a COM reference until it is garbage-collected or released with
        /// Marshal.ReleaseComObject.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(72)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IQOPENLib.IiQObjectIf getNetworkProfiles();
        
        /// <summary>
        /// Looks up an attribute interface by BSTR id and returns it wrapped the same way; a null
        /// result is possible if the COM side returns a null pointer.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(73)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IQOPENLib.IiQAttributeIf getAttributeIf([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string id);
        
        /// <summary>
        /// Gives the point count for one line, which bounds ptIndex in the getRawPointData variants
        /// called with the same lineIndex.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(77)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getNumRawPoints([System.Runtime.InteropServices.InAttribute()] int lineIndex);
        
        /// <summary>
        /// Each point comes back through six out ints (distance, reflection, three phases,
        /// uncertainty); the bool result is separate from these values, and any failing HRESULT
        /// still throws before the outs are read.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(78)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool getRawPointData([System.Runtime.InteropServices.InAttribute()] int lineIndex, [System.Runtime.InteropServices.InAttribute()] int ptIndex, out int distance, out int reflection, out int phase0, out int phase1, out int phase2, out int uncertainty);
        
        [System.Runtime.InteropServices.DispIdAttribute(80)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int moveToVerticalAngle([System.Runtime.InteropServices.InAttribute()] double angle);
        
        /// <summary>
        /// Same addressing as getRawPointData but with five phase values, phase0 to phase4; the
        /// 6Phases variant adds phase5, so callers pick the variant that matches the number of
        /// phases they need.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(82)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool getRawPointData5Phases([System.Runtime.InteropServices.InAttribute()] int lineIndex, [System.Runtime.InteropServices.InAttribute()] int ptIndex, out int distance, out int reflection, out int phase0, out int phase1, out int phase2, out int phase3, out int phase4, out int uncertainty);
        
        [System.Runtime.InteropServices.DispIdAttribute(83)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getEyeSafetyDistance(out double distanceAxial, out double distanceRadial);
        
        [System.Runtime.InteropServices.DispIdAttribute(84)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool getRawPointData6Phases([System.Runtime.InteropServices.InAttribute()] int lineIndex, [System.Runtime.InteropServices.InAttribute()] int ptIndex, out int distance, out int reflection, out int phase0, out int phase1, out int phase2, out int phase3, out int phase4, out int phase5, out int uncertainty);
        
        /// <summary>
        /// Sends a BSTR command to a numbered port and returns a BSTR reply, bounded by an int
        /// timeout whose unit is set by the COM side.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(92)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string portControlWait([System.Runtime.InteropServices.InAttribute()] int portNo, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string command, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string expectedResult, [System.Runtime.InteropServices.InAttribute()] int timeout);
        
        /// <summary>
        /// The default values for installListener and expectedResult are written into each caller
        /// at compile time, so a caller that omits them sends false and an empty string as real
        /// arguments.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(93)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool portControl([System.Runtime.InteropServices.InAttribute()] int portNo, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string command, [System.Runtime.InteropServices.InAttribute()] bool installListener = false, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string expectedResult = "");
        
        /// <summary>
        /// Takes no port number, so it acts on listener state held by the object rather than on a
        /// particular port; its void result means failures surface only as COMException.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(94)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void portCtrlStopListening();
        
        /// <summary>
        /// Returns one BSTR per call; a caller that wants more lines calls it again.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(96)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string nextPortCtrlLineAvail();
        
        /// <summary>
        /// Void member: the path goes in as a BSTR, and there is no return value, so any failure is
        /// reported only by an exception from the HRESULT.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(97)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void remoteInstall([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string pathToFile);
        
        /// <summary>
        /// Its int result is separate from the text that getScannerVersionInfo returns, which is
        /// chosen by the what key.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(99)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int updateScannerVersionInfo();
        
        [System.Runtime.InteropServices.DispIdAttribute(100)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string getScannerVersionInfo([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string what);
        
        /// <summary>
        /// switchLaserOn is declared as an int, not a bool, so callers pass numeric values;
        /// numGrabs also crosses unchecked, and the void result means errors appear only as
        /// exceptions.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(101)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void recordRawADCDataIntoFile([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string pathToDirectory, [System.Runtime.InteropServices.InAttribute()] int numGrabs, [System.Runtime.InteropServices.InAttribute()] int switchLaserOn);
        
        /// <summary>
        /// Both CAN identifiers are shorts, so managed values must fit in -32768..32767; the
        /// message and reply are BSTRs, and timeout is an int whose unit is set by the COM side.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(105)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string sendCANMessageAndWait([System.Runtime.InteropServices.InAttribute()] short CANID, [System.Runtime.InteropServices.InAttribute()] short responseCANID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string message, [System.Runtime.InteropServices.InAttribute()] int timeout);
        
        /// <summary>
        /// Appends a BSTR to the device log and reports the outcome as a bool; a failing HRESULT
        /// throws before that bool is seen.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(106)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        bool insertInScannerLog([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string logMsg);
    }
}
