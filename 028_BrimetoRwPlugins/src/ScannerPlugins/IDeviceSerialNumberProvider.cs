/*
 * Try-style serial number lookup per device id; use sn only on true.
 */
using System.ComponentModel.Composition;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    public interface IDeviceSerialNumberProvider
    {
        bool TryGetSerialNumber(int deviceId, out string sn);
    }
}
