/*
 * Connects to a scanner over IP by address or host name, with Disconnect and an IsConnected check.
 */
using System.Net;
using System.ComponentModel.Composition;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    [InheritedExport]
    public interface IScannerConnectionViaIP
    {
        void Connect(IPAddress address);
        void Connect(string hostname);
        void Disconnect();
        bool IsConnected { get; }
        string DefaultConnectionInformation { get; }
    }
}
