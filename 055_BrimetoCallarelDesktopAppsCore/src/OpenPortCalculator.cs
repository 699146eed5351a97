/*
 * Picks a local port for a service to bind by taking one snapshot of the ports already in use and
 * walking upward from the caller's preferred port until it reaches a number that is not in that
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Brimeto.Callarel.DesktopApps.Core
{
    /// <summary>
    /// A utility class for calculating open port numbers.
    /// </summary>
    public class OpenPortCalculator
    {
        /// <summary>
        /// The maximum port we will allow to return.
        /// </summary>
        public const int MaxPort = 65535;

        /// <summary>
        /// The minimum port we will allow to return.
        /// </summary>
        public const int MinPort = 1024;

        /// <summary>
        /// Calculates an open port using the given preferred port.
        /// </summary>
        /// <param name="preferredPort"></param>
        /// <returns></returns>
        public int Calculate(int preferredPort)
        {
            // Both bounds are inclusive, so 1024 and 65535 are accepted while 80 or 70000 throw
            // before any system query is made.
            if (preferredPort < MinPort || preferredPort > MaxPort)
            {
                throw new ArgumentOutOfRangeException(nameof(preferredPort), $"Preferred port must be between {MinPort} and {MaxPort}.");
            }

            // The snapshot is taken once, so every candidate in the loop is checked against the
            // same list.
            var activePorts = GetActivePorts();
            
            // Example: with a preferred port of 5000 and ports 5000 and 5001 in use, the loop
            // skips both and returns 5002.
            for (var port = preferredPort; port <= MaxPort; port++)
            {
                if (!activePorts.Contains(port))
                {
                    return port;
                }
            }
            
            // Reached when every candidate from the preferred port upward appears in the snapshot.
            throw new InvalidOperationException("No open port was found.");
        }

        /// <summary>
        /// Collects local ports from active TCP connections, TCP listeners and UDP listeners, and
        /// keeps duplicates because the caller only tests membership.
        /// </summary>
        private List<int> GetActivePorts()
        {
            var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            var tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            var tcpListeners = ipGlobalProperties.GetActiveTcpListeners();
            var udpListeners = ipGlobalProperties.GetActiveUdpListeners();

            // Only the local end of each connection counts, so a remote peer's port never blocks a
            // candidate.
            var tcpActiveConnectionPorts = tcpConnInfoArray.Select(conn => conn.LocalEndPoint.Port);
            var tcpActiveListenerPorts = tcpListeners.Select(conn => conn.Port);
            var udpActiveListenerPorts = udpListeners.Select(conn => conn.Port);

            return tcpActiveConnectionPorts.Concat(udpActiveListenerPorts).Concat(tcpActiveListenerPorts).ToList();
        }
    }
}
