/*
 * Contract for receiving scan lines over the network while the scanner records. A caller takes a
 * session from PrepareStreamingSession, handles ScanLineAvailable, and disposes the session when
 * done. Sessions are counted: two apps holding sessions bring the count to 2. One disposal leaves
 * 1 and streaming continues; only the second stops it. A handle that is never disposed keeps the
 * count above zero.
 */
using System;
using System.ComponentModel.Composition;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    public interface INetworkLiveStream
    {
        /// <summary>
        /// To get a network stream from a scanner, this method must be called first.
        /// This method is reference-counted: with each call to this method, an internal 
        /// reference count is incremented; calling Dispose on the returned IDisposable
        /// decrements the counter, and the network live streaming session is stopped
        /// when the counter reaches 0.
        /// This facilitates the use of this plugin by more than one app, and making the 
        /// plugin smart enough to know that when one app needs the stream, all apps get it.
        /// </summary>
        /// <returns>
        /// An IDisposable for the streaming session.  
        /// Dispose() must be called when your use of this interface is no longer needed.
        /// </returns>
        /// <exception cref="InvalidOperationException"></exception>
        IDisposable PrepareStreamingSession();

        /// <summary>
        /// The event fires once a complete line of scan points becomes
        /// available as the scanner records and streams live scan data.
        /// </summary>
        event EventHandler<NetworkLiveStreamEventArgs> ScanLineAvailable;
    }
}
