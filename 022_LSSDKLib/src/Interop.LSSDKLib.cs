/*
 * Suppresses the compiler's missing-XML-comment warning for everything up to the matching restore
 * at the end. The rest of the file connects the scanner's COM "scan completed" event to .NET
 * delegates. The provider wraps the scanner object as a connection point container. On the first
 * subscription it looks up the event's connection point. Each added delegate gets its own sink
 * helper, which is advised on that point and keeps the cookie needed to unadvise it later.
 * Removing the last sink releases the connection point, so a later subscription starts over.
 * IScanCtrlSDK declares the scanner's commands by dispatch id, and most of them return an int.
 */
#pragma warning disable 1591

namespace LSSDKLib
{
    /// <summary>
    /// _IScanCtrlSDKEvents_SinkHelper
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class _IScanCtrlSDKEvents_SinkHelper : _IScanCtrlSDKEvents
    {
        /// <summary>scanCompletedDelegate Handler</summary>
        public _IScanCtrlSDKEvents_scanCompletedEventHandler m_scanCompletedDelegate;
        
        /// <summary>dwCookie</summary>
        public int m_dwCookie;
        
        /// <summary>scanCompleted</summary>
        public void scanCompleted()
        {
            // The delegate is assigned only after Advise has returned, so a callback that arrives
            // in that gap finds it null and does nothing.
            if (m_scanCompletedDelegate != null)
            {
                m_scanCompletedDelegate();
                return;
            }
        }
        
        /// <summary>_IScanCtrlSDKEvents_SinkHelper</summary>
        internal _IScanCtrlSDKEvents_SinkHelper()
        {
            // A cookie of zero means the sink has not been advised yet. The provider overwrites it
            // with the cookie that Advise returns.
            m_dwCookie = 0;
            m_scanCompletedDelegate = null;
        }
    }

    internal sealed partial class _IScanCtrlSDKEvents_EventProvider : _IScanCtrlSDKEvents_Event, System.IDisposable
    {    
        /// <summary>
        /// Holds the scanner object cast to IConnectionPointContainer. Init uses it to find the
        /// event's connection point.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Lists one sink helper per subscribed delegate. It is null until the first add, and null
        /// again after the last remove.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// The connection point that all sinks are advised on. Null means Init must run before the
        /// next Advise.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
    
        /// <summary>
        /// Init is called only from add_scanCompleted, under the lock, and only when
        /// m_ConnectionPoint is null.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint oConnectionPoint = null;
            // Identifies the event interface whose connection point is requested. It is passed by
            // ref because FindConnectionPoint takes the GUID that way.
            System.Guid guid = new System.Guid(new byte[] {
                    (byte)141,
                    (byte)95,
                    (byte)216,
                    (byte)100,
                    (byte)209,
                    (byte)184,
                    (byte)82,
                    (byte)76,
                    (byte)162,
                    (byte)10,
                    (byte)204,
                    (byte)217,
                    (byte)18,
                    (byte)198,
                    (byte)191,
                    (byte)236});
            // If this lookup throws, m_ConnectionPoint stays null and the list is not created, so
            // the next add calls Init again.
            m_ConnectionPointContainer.FindConnectionPoint(ref guid, out oConnectionPoint);
            m_ConnectionPoint = oConnectionPoint;
            // Creating a new list here discards any earlier list. This is harmless because Init
            // only runs when no connection point is held.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Each call adds a separate sink, even for the same delegate. Adding a handler twice makes
        /// it run twice per event and needs two removes.
        /// </summary>
        public void add_scanCompleted(_IScanCtrlSDKEvents_scanCompletedEventHandler value)
        {
            lock (this)
            {
                // Covers both the first subscription and any subscription after the last removal
                // released the connection point.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IScanCtrlSDKEvents_SinkHelper oSink = new _IScanCtrlSDKEvents_SinkHelper();
                int dwCookie = 0;
                // If Advise throws, the sink is never added to the list, so nothing is left to
                // unadvise.
                m_ConnectionPoint.Advise(oSink, out dwCookie);
                // The cookie is stored on the sink because Unadvise needs that exact value when
                // the delegate is removed.
                oSink.m_dwCookie = dwCookie;
                oSink.m_scanCompletedDelegate = value;
                m_aEventSinkHelpers.Add(oSink);
            }
        }
        
        /// <summary>
        /// Removes only the first sink whose delegate matches. Delegate Equals compares the target
        /// and the method, so a new delegate built from the same instance method still matches.
        /// </summary>
        public void remove_scanCompleted(_IScanCtrlSDKEvents_scanCompletedEventHandler value)
        {
            lock (this)
            {
                // The list is null when nothing was ever added, or after the last sink was
                // removed. Removing in that state does nothing.
                if (m_aEventSinkHelpers == null) return;
                // This count is taken before any removal. The check below relies on that.
                int iEventCounts = m_aEventSinkHelpers.Count;
                for (int i = 0; i < iEventCounts; i++)
                {
                    _IScanCtrlSDKEvents_SinkHelper oSink = (_IScanCtrlSDKEvents_SinkHelper)m_aEventSinkHelpers[i];
                    // A delegate that was never added matches nothing, so the loop ends without
                    // any change.
                    if ((oSink.m_scanCompletedDelegate != null) && (oSink.m_scanCompletedDelegate.Equals(value)))
                    {
                        // The sink is taken out of the list before Unadvise. If Unadvise throws,
                        // the sink is already gone from the list.
                        m_aEventSinkHelpers.RemoveAt(i);
                        m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                        // The count is from before RemoveAt, so a value of 1 means the list is now
                        // empty. For example, with one subscriber the count is 1 and the point is
                        // released. With two, the count is 2 and the point stays.
                        if (iEventCounts <= 1)
                        {
                            // Releasing the runtime wrapper and nulling both fields makes the next
                            // add run Init again to get a fresh connection point.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        // The loop stops after one match, which also keeps the cached count from
                        // indexing past the shortened list.
                        break;
                    }
                }
            }
        }
    
        /// <summary>
        /// The cast queries the COM object for IConnectionPointContainer and throws
        /// InvalidCastException if the object does not support it. No connection point is requested
        /// until a handler is added.
        /// </summary>
        public _IScanCtrlSDKEvents_EventProvider(object RCWofConnectionPoint)
        {
         m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)RCWofConnectionPoint;
        }

        /// <summary>
        /// SuppressFinalize runs after the direct Finalize call, so the garbage collector does not
        /// call it again for this object.
        /// </summary>
        public void Dispose()
        {
            Finalize();
            System.GC.SuppressFinalize(this);
        }

    }

    /// <summary>HelicalRecordingStatus</summary>
    public enum HelicalRecordingStatus
    {
        /// <summary>HRSUnknown</summary>
        HRSUnknown = 0,
        /// <summary>HRSPaused</summary>
        HRSPaused = 1,
        /// <summary>HRSRecording</summary>
        HRSRecording = 2,
    }

    /// <summary>IScanCtrlSDK</summary>
    [System.Runtime.InteropServices.Guid("C91F2C24-2078-446B-B9D5-7997F16FE655")]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeLibType((short)4160)]
    public interface IScanCtrlSDK : IQOPENLib.IiQLicensedInterfaceIf
    {
        /// <summary>License</summary>
        [System.Runtime.InteropServices.DispId(1024)]
        string License { [System.Runtime.InteropServices.DispId(1024)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.InteropServices.DispId(1024)] [param: System.Runtime.InteropServices.In()] [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }
        
        /// <summary>startScan</summary>
        [System.Runtime.InteropServices.DispId(2)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int startScan();
        
        /// <summary>stopScan</summary>
        [System.Runtime.InteropServices.DispId(3)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int stopScan();
        
        /// <summary>shutDown</summary>
        [System.Runtime.InteropServices.DispId(4)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int shutDown();
        
        /// <summary>connect</summary>
        [System.Runtime.InteropServices.DispId(8)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int connect();
        
        /// <summary>syncParam</summary>
        [System.Runtime.InteropServices.DispId(19)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int syncParam();
        
        /// <summary>requestScannerAngles</summary>
        [System.Runtime.InteropServices.DispId(21)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int requestScannerAngles();
        
        /// <summary>moveToHorizontalAngle</summary>
        [System.Runtime.InteropServices.DispId(24)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int moveToHorizontalAngle([System.Runtime.InteropServices.In()] double angle);
        
        /// <summary>getExceptionMsg</summary>
        [System.Runtime.InteropServices.DispId(26)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        string getExceptionMsg([System.Runtime.InteropServices.In()] int index);
        
        /// <summary>clearExceptions</summary>
        [System.Runtime.InteropServices.DispId(28)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int clearExceptions();
        
        /// <summary>getExceptionCode</summary>
        [System.Runtime.InteropServices.DispId(29)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int getExceptionCode([System.Runtime.InteropServices.In()] int index);
        
        /// <summary>recordScan</summary>
        [System.Runtime.InteropServices.DispId(102)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int recordScan();
        
        /// <summary>pauseScan</summary>
        [System.Runtime.InteropServices.DispId(103)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int pauseScan();
        
        /// <summary>inquireRecordingStatus</summary>
        [System.Runtime.InteropServices.DispId(104)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        int inquireRecordingStatus(out HelicalRecordingStatus status);
    }
}
#pragma warning restore 1591
