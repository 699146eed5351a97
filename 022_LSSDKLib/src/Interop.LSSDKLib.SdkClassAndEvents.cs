/*
 * Declares the managed surface of a COM scanner-control component: two enums whose numbers cross
 * the COM boundary, a creatable licensed class whose extern members the runtime forwards to that
 * component, the IDispatch event interface it calls back through, and the delegate for that
 * callback. No member has a managed body, so every call only marshals its arguments (strings as
 * BSTRs, enums as integers, out and ref parameters as pointers) and hands back what the component
 * reports. The same operations are reached two ways: public virtual methods on a class reference,
 * and explicit implementations reached only through an IiQScanOpInterf or IScanCtrlSDK reference,
 * which also carry properties such as progress, angles and the exception count. Completion reaches
 * managed code only as the parameterless scanCompleted callback, so callers read status, progress
 * and exceptions back through the query members afterwards.
 */
namespace LSSDKLib {
    /// <summary>
    /// Hidden from COM, so only managed code sees it; its empty parameter list matches
    /// scanCompleted at dispatch id 1, so a handler learns only that a scan finished and must query
    /// status or exceptions itself.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IScanCtrlSDKEvents_scanCompletedEventHandler();

    /// <summary>
    /// Values travel to the component as their integers, so the explicit numbers, not the names,
    /// decide what is set; renumbering or reordering an entry changes what the scanner receives.
    /// </summary>
    public enum StorageMode {
        SMAuto = 0,
        SMLocal = 1,
        SMRemote = 2,
        /// <summary>
        /// Highest named value; an int outside 0 to 3 cast to StorageMode still crosses the
        /// boundary unchanged, because no managed code checks the range.
        /// </summary>
        SMUndefined = 3,
    }

    /// <summary>
    /// Same integer rule as StorageMode: StationaryColor reaches the component as 3, and a number
    /// with no named member that comes back from a getter prints as the bare integer.
    /// </summary>
    public enum ScanMode {
        StationaryGrey = 0,
        HelicalGrey = 1,
        HelicalCanGrey = 2,
        StationaryColor = 3,
    }

#if !VELNONOR_SDK_STANDIN
    /// <summary>
    /// ComImport with this GUID makes new ScanCtrlSDKClass() ask COM to create the component rather
    /// than a managed object, and ClassInterfaceType.None means no class interface exists, so
    /// members resolve through the interfaces after the colon. ComSourceInterfaces names
    /// _IScanCtrlSDKEvents as the outgoing interface in the double-null-terminated list form the
    /// attribute expects, and FLicensed marks creation as requiring the component's license, so
    /// construction can fail before any method runs.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("9F3666ED-F5E1-438C-86E4-318C2991AE6A")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfaces("LSSDKLib._IScanCtrlSDKEvents\0\0")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate | System.Runtime.InteropServices.TypeLibTypeFlags.FLicensed)]
    public class ScanCtrlSDKClass : IQOPENLib.IiQLicensedInterfaceIf, LSSDKLib.ScanCtrlSDK, LSSDKLib._IScanCtrlSDKEvents_Event, LSSDKLib.IScanCtrlSDK, LSSDKLib.IiQScanOpInterf {
        
        /// <summary>
        /// Shares DispId 1024 with get_License, so IDispatch callers see the pair as one property
        /// put and get; SpecialName keeps both recognised as accessors. The managed string is
        /// copied into a BSTR for the call.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1024)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern void set_License([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string License);

        /// <summary>
        /// The BSTR the component returns is converted to a managed string, and the marshaler frees
        /// the BSTR afterwards.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1024)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string get_License();

        /// <summary>
        /// Explicit implementation, reachable only through an IScanCtrlSDK reference; it talks to
        /// the same COM object as get_License and set_License on the class.
        /// </summary>
        extern string LSSDKLib.IScanCtrlSDK.License {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set ;
        }

        /// <summary>
        /// Returns the component's int untouched; no managed logic interprets it, so the caller
        /// decides what a nonzero result means. COM calls are synchronous, so while the component
        /// works the managed caller waits.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int startScan();
        
        /// <summary>
        /// Forwards straight to the component; nothing here checks that a scan is running first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int stopScan();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int shutDown();
        
        /// <summary>
        /// Connection state can also be read as the bool IiQScanOpInterf.Connected or the int from
        /// isConnected; neither is cached, so each read is a fresh call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int connect();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int syncParam();
        
        /// <summary>
        /// Returns no angle itself; the shown angle readings are the getter-only
        /// IiQScanOpInterf.HorizontalAngle and the ReceivedScannerAngles flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int requestScannerAngles();
        
        /// <summary>
        /// The double passes through unchanged with no managed clamp to HorizontalAngleMin or
        /// HorizontalAngleMax, so any range check rests with the component.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int moveToHorizontalAngle([System.Runtime.InteropServices.In()] double angle);
        
        /// <summary>
        /// The index goes to the component with no managed bounds check against
        /// IiQScanOpInterf.NumberExceptions, so only the component decides what an index past that
        /// count returns.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string getExceptionMsg([System.Runtime.InteropServices.In()] int index);
        
        /// <summary>
        /// Holds no managed state; message and code reads before and after it both go straight to
        /// the component.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int clearExceptions();
        
        /// <summary>
        /// Takes the same index as getExceptionMsg, so a message and its code come from two
        /// separate calls; if the component's list changes between them, the pair can mismatch.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getExceptionCode([System.Runtime.InteropServices.In()] int index);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int recordScan();
        
        /// <summary>
        /// Like the other scan controls it only forwards the call; nothing here enforces an order
        /// such as start before pause, so sequencing rules live in the component.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int pauseScan();
        
        /// <summary>
        /// status is filled by the component through an out pointer, separate from the int result,
        /// so the caller has two values to check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int inquireRecordingStatus(out LSSDKLib.HelicalRecordingStatus status);

        /// <summary>
        /// Another declaration of License, reached only when the object is held as IiQScanOpInterf;
        /// the string still crosses as a BSTR both ways.
        /// </summary>
        extern string LSSDKLib.IiQScanOpInterf.License {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set ;
        }

        /// <summary>
        /// Getter only and reachable only through an IiQScanOpInterf reference; getScanProgress on
        /// the class reports through an out int named percent, with its int result kept separate.
        /// </summary>
        extern int LSSDKLib.IiQScanOpInterf.ScanProgress {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
        }

        /// <summary>
        /// Explicit twin of the public startScan: which one runs depends only on the static type of
        /// the reference, and both reach the same COM object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.startScan();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.stopScan();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.shutDown();

        /// <summary>
        /// The setter copies the text into a BSTR with no format check, so a malformed address
        /// reaches the component exactly as typed.
        /// </summary>
        extern string LSSDKLib.IiQScanOpInterf.ScannerIP {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set ;
        }

        /// <summary>
        /// Read-only; each read is a new call to the component, nothing is cached in the wrapper.
        /// </summary>
        extern bool LSSDKLib.IiQScanOpInterf.Connected {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.connect();

        /// <summary>
        /// Get and set pass the ScanMode integer directly, for example HelicalGrey as 1.
        /// </summary>
        extern LSSDKLib.ScanMode LSSDKLib.IiQScanOpInterf.ScanMode {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        /// <summary>
        /// Min and max are separate setters with no managed check that min stays below max, so
        /// changing the pair one call at a time can pass through an inverted state that only the
        /// component can reject.
        /// </summary>
        extern double LSSDKLib.IiQScanOpInterf.VerticalAngleMin {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        extern double LSSDKLib.IiQScanOpInterf.VerticalAngleMax {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        /// <summary>
        /// Same as the vertical pair: two independent calls with no managed ordering check between
        /// HorizontalAngleMin and HorizontalAngleMax.
        /// </summary>
        extern double LSSDKLib.IiQScanOpInterf.HorizontalAngleMin {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        extern double LSSDKLib.IiQScanOpInterf.HorizontalAngleMax {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        /// <summary>
        /// Settable, while NumRows below has only a getter, so the row count is whatever the
        /// component reports, not something the caller sets here.
        /// </summary>
        extern int LSSDKLib.IiQScanOpInterf.NumCols {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        extern int LSSDKLib.IiQScanOpInterf.NumRows {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
        }

        extern int LSSDKLib.IiQScanOpInterf.Resolution {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        /// <summary>
        /// Sent as a BSTR with no managed check of its characters or length.
        /// </summary>
        extern string LSSDKLib.IiQScanOpInterf.ScanBaseName {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set ;
        }

        /// <summary>
        /// A plain int passed unchanged, so zero or negative numbers reach the component as given.
        /// </summary>
        extern int LSSDKLib.IiQScanOpInterf.ScanFileNumber {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.syncParam();

        extern int LSSDKLib.IiQScanOpInterf.NoiseCompression {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.requestScannerAngles();

        /// <summary>
        /// Getter only; reading it does not trigger requestScannerAngles, it just returns what the
        /// component currently reports.
        /// </summary>
        extern bool LSSDKLib.IiQScanOpInterf.ReceivedScannerAngles {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
        }

        extern double LSSDKLib.IiQScanOpInterf.HorizontalAngle {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.moveToHorizontalAngle([System.Runtime.InteropServices.In()] double angle);

        /// <summary>
        /// Getter-only int read fresh from the component on every access.
        /// </summary>
        extern int LSSDKLib.IiQScanOpInterf.ScanTime {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        extern string LSSDKLib.IiQScanOpInterf.getExceptionMsg([System.Runtime.InteropServices.In()] int index);

        /// <summary>
        /// Getter-only count; it and the index-based readers are separate calls, so an exception
        /// added after the count is read is not reflected in the number already held.
        /// </summary>
        extern int LSSDKLib.IiQScanOpInterf.NumberExceptions {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.clearExceptions();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.getExceptionCode([System.Runtime.InteropServices.In()] int index);

        /// <summary>
        /// Crosses as the StorageMode integer, for example SMRemote as 2; SMUndefined can be
        /// assigned too, since nothing restricts the setter.
        /// </summary>
        extern LSSDKLib.StorageMode LSSDKLib.IiQScanOpInterf.StorageMode {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        /// <summary>
        /// Path copied into a BSTR with no managed check that it exists or is well formed.
        /// </summary>
        extern string LSSDKLib.IiQScanOpInterf.RemoteScanStoragePath {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set ;
        }

        extern int LSSDKLib.IiQScanOpInterf.MeasurementRate {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        extern LSSDKLib.RemoteScanAccessStatus LSSDKLib.IiQScanOpInterf.RemoteScanAccess {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        /// <summary>
        /// Plain int passed unchanged; zero or negative values reach the component as set.
        /// </summary>
        extern int LSSDKLib.IiQScanOpInterf.SplitAfterLines {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get ;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.In()]
            set ;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.recordScan();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.pauseScan();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern int LSSDKLib.IiQScanOpInterf.inquireRecordingStatus(out LSSDKLib.HelicalRecordingStatus status);
        
        /// <summary>
        /// Reports through an out int next to the int result, so the caller gets two numbers and
        /// must not read the result as the status.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getScannerStatus(out int status);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getRecordStatus(out int status);
        
        /// <summary>
        /// Takes a plain int, so a value read from getRecordStatus can be written back unchanged;
        /// nothing restricts the range.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int setRecordStatus([System.Runtime.InteropServices.In()] int status);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int isConnected();
        
        /// <summary>
        /// The out BSTR is converted to a managed string and freed by the marshaler; a null BSTR
        /// from the component becomes a null string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getScanPathName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string pathName);
        
        /// <summary>
        /// Width passes as an unchecked int, so zero or negative values are the component's to
        /// handle.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int setScanImageWidth([System.Runtime.InteropServices.In()] int width);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getScanImagePath([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string path);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getScanProgress(out int percent);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getTriggerResolution(out int triggerMode);
        
        /// <summary>
        /// Takes triggerMode by ref while getTriggerResolution uses out, so the caller must assign
        /// the variable before this call; the component receives a pointer to it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int setTriggerResolution([System.Runtime.InteropServices.In()] ref int triggerMode);
        
        /// <summary>
        /// The attribute name is copied into a BSTR and matched by the component, so a misspelled
        /// name has no compile-time check and its failure shows only at run time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getRealAttr([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, out double value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int setRealAttr([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, [System.Runtime.InteropServices.In()] double value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getIntAttr([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, out int value);
        
        /// <summary>
        /// The managed side cannot tell an int attribute from a real or string one, so choosing the
        /// right typed pair for an attribute is the caller's job.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int setIntAttr([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, [System.Runtime.InteropServices.In()] int value);
        
        /// <summary>
        /// Both the name in and the value out cross as BSTRs; the returned one is freed by the
        /// marshaler after conversion.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getStrAttr([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string value);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int setStrAttr([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string attName, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string value);
        
        /// <summary>
        /// Carries no values itself, so any effect depends on state already set on the component
        /// through earlier property and attribute setters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int writeParam();
        
        /// <summary>
        /// Returns one distance through an out double; getEyeSafetyDistance below returns an axial
        /// and a radial value as two outs instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getEyeSafetyDist(out double distance);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int completeScanArea();
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int cameraRun();
        
        /// <summary>
        /// Returns an int rather than a bool, so callers compare it themselves, and each poll is
        /// another COM call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int isWaitingForCameraRun();
        
        /// <summary>
        /// Returns a COM interface wrapped in a runtime callable wrapper; the component object
        /// stays alive until that wrapper is collected or released with Marshal.ReleaseComObject.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern IQOPENLib.IiQObjectIf getNetworkProfiles();
        
        /// <summary>
        /// Same lifetime rule as getNetworkProfiles; the id string is copied into a BSTR and
        /// matched by the component.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern IQOPENLib.IiQAttributeIf getAttributeIf([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string id);
        
        /// <summary>
        /// Returns the count directly rather than through an out, and takes the same lineIndex as
        /// the raw point readers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getNumRawPoints([System.Runtime.InteropServices.In()] int lineIndex);
        
        /// <summary>
        /// The six out ints hold only what the component wrote, so check the bool before using
        /// them. Reading a whole line costs one COM call per point, so 10,000 points mean 10,000
        /// round trips.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool getRawPointData([System.Runtime.InteropServices.In()] int lineIndex, [System.Runtime.InteropServices.In()] int ptIndex, out int distance, out int reflection, out int phase0, out int phase1, out int phase2, out int uncertainty);
        
        /// <summary>
        /// The double passes with no managed check against VerticalAngleMin or VerticalAngleMax.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int moveToVerticalAngle([System.Runtime.InteropServices.In()] double angle);
        
        /// <summary>
        /// Same shape as getRawPointData with phase3 and phase4 added; every out is an int, so
        /// swapping two arguments compiles without any warning.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool getRawPointData5Phases([System.Runtime.InteropServices.In()] int lineIndex, [System.Runtime.InteropServices.In()] int ptIndex, out int distance, out int reflection, out int phase0, out int phase1, out int phase2, out int phase3, out int phase4, out int uncertainty);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int getEyeSafetyDistance(out double distanceAxial, out double distanceRadial);
        
        /// <summary>
        /// Adds phase5; uncertainty stays the last out in all three readers, which differ only in
        /// how many phase outs they fill.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool getRawPointData6Phases([System.Runtime.InteropServices.In()] int lineIndex, [System.Runtime.InteropServices.In()] int ptIndex, out int distance, out int reflection, out int phase0, out int phase1, out int phase2, out int phase3, out int phase4, out int phase5, out int uncertainty);
        
        /// <summary>
        /// command and expectedResult go as BSTRs and the reply comes back as one; the managed
        /// thread blocks for as long as the component waits, up to whatever timeout means to it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string portControlWait([System.Runtime.InteropServices.In()] int portNo, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string command, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string expectedResult, [System.Runtime.InteropServices.In()] int timeout);
        
        /// <summary>
        /// Optional plus DefaultParameterValue let C# callers omit the last two arguments:
        /// portControl(1, cmd) sends installListener as false and expectedResult as an empty
        /// string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool portControl([System.Runtime.InteropServices.In()] int portNo, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string command, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.DefaultParameterValue(false)] bool installListener, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.DefaultParameterValue("")] string expectedResult);
        
        /// <summary>
        /// void, so the caller receives no result code from it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void portCtrlStopListening();
        
        /// <summary>
        /// Takes no port number, so which port it reads from is decided by component state, not by
        /// this call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string nextPortCtrlLineAvail();
        
        /// <summary>
        /// pathToFile passes as a BSTR with no managed existence check, and the void result means
        /// no code comes back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void remoteInstall([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string pathToFile);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern int updateScannerVersionInfo();
        
        /// <summary>
        /// A separate call from updateScannerVersionInfo; any dependency between the two lives in
        /// the component, since nothing here links them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string getScannerVersionInfo([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string what);
        
        /// <summary>
        /// switchLaserOn is an int, not a bool, so whatever number is passed goes through as given,
        /// and numGrabs is unchecked, so zero or negative counts reach the component.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void recordRawADCDataIntoFile([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string pathToDirectory, [System.Runtime.InteropServices.In()] int numGrabs, [System.Runtime.InteropServices.In()] int switchLaserOn);
        
        /// <summary>
        /// The IDs are 16-bit signed shorts: values up to 32767 pass directly, and larger ones need
        /// an unchecked cast that wraps, so 40000 becomes -25536.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string sendCANMessageAndWait([System.Runtime.InteropServices.In()] short CANID, [System.Runtime.InteropServices.In()] short responseCANID, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string message, [System.Runtime.InteropServices.In()] int timeout);
        
        /// <summary>
        /// logMsg is copied into a BSTR; the bool result is the only sign of whether the entry was
        /// taken.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool insertInScannerLog([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string logMsg);
    }

#endif

    /// <summary>
    /// Outgoing interface the component calls on its subscribers through IDispatch, so calls are
    /// matched by dispatch id rather than by method name or vtable slot.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("64D85F8D-B8D1-4C52-A20A-CCD912C6BFEC")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface _IScanCtrlSDKEvents {
        
        /// <summary>
        /// DispId 1 must match the id the component fires; changing it would leave subscribed
        /// handlers silently never called.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void scanCompleted();
    }
}
