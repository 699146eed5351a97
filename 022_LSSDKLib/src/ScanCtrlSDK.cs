/*
 * The coclass interface and the event interface of the scanner-control SDK that the interop here
 * names and the vendor type library would supply, written by hand from their users (the
 * coclass in Interop.LSSDKLib.SdkClassAndEvents.cs and 034).
 */
namespace LSSDKLib
{
    /// <summary>Raised by the SDK object when a scan has finished.</summary>
    public interface _IScanCtrlSDKEvents_Event
    {
        event _IScanCtrlSDKEvents_scanCompletedEventHandler scanCompleted;
    }

    /// <summary>The creatable SDK object as one interface: its control interface and its event.</summary>
    public interface ScanCtrlSDK : IScanCtrlSDK, _IScanCtrlSDKEvents_Event
    {
    }
}

namespace LSSDKLib
{
    /// <summary>
    /// The half of the event provider that joins its add and remove methods to the event and
    /// releases every advised sink when the provider is disposed.
    /// </summary>
    internal sealed partial class _IScanCtrlSDKEvents_EventProvider
    {
        event _IScanCtrlSDKEvents_scanCompletedEventHandler _IScanCtrlSDKEvents_Event.scanCompleted
        {
            add { add_scanCompleted(value); }
            remove { remove_scanCompleted(value); }
        }

#pragma warning disable 465
        public void Finalize()
#pragma warning restore 465
        {
            lock (this)
            {
                if (m_ConnectionPoint == null) return;
                foreach (_IScanCtrlSDKEvents_SinkHelper oSink in m_aEventSinkHelpers)
                {
                    m_ConnectionPoint.Unadvise(oSink.m_dwCookie);
                }
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
