/*
 * Contract for the redirect listener: bind an address and port, then register the one-shot
 * callback that receives redirect query strings.
 */
using System;
using System.Threading.Tasks;

namespace Brimeto.ID.Desktop
{
    internal interface IListener : IDisposable
    {
        string Address { get; set; }
        int Port { get; set; }
        bool Start(int port = 0);
        Task SetCallbackFunction(LocalhostListener.CallbackFunction callback);
    }
}
