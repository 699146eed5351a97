/*
 * Scanner storage status: whether a device is present and ready, plus pending write counts and
 * queue size.
 */
using System.ComponentModel.Composition;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    public interface IScannerStorageDetails
    {
        bool IsStorageDeviceConnected { get; }
        bool IsStorageDeviceReady { get; }
        int GetPendingWrites();
        int GetPendingWritesQueueSize();
    }
}
