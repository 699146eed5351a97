/*
 * Tests how creating a LivePermissionClient fails against a refusing service, with no address set,
 * and against a port where nothing listens. The service address is read from a process environment
 * variable, so each test clears it in a finally block. PermissionService.IsInstalled and IsRunning
 * are checked first so that each failure is tied to the right case.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2;
using Brimeto.Rw.Permission;
using PermissionService;
using Xunit;

namespace Brimeto.Rw.Permission.Tests
{
    // One class: the tests share the process-wide address setting.
    public class LivePermissionClientTests
    {
        /// <summary>
        /// Every test builds the client with the same build date, base directory, name "tmp" and id
        /// 202.
        /// </summary>
        private static LivePermissionClient Create() =>
            new LivePermissionClient(AssemblyLicense.BuildDateUtc, AppContext.BaseDirectory, "tmp", new uint[] { 202 });

        [Fact]
        public async Task A_start_against_the_refusing_service_is_refused()
        {
            // Starts a local service that refuses clients; await using stops it after the test.
            await using var server = await PermissionServer.StartAsync();
            Environment.SetEnvironmentVariable(Permission.PermissionService.AddressSetting, server.Address.ToString());
            try
            {
                Assert.True(Permission.PermissionService.IsInstalled);
                Assert.True(Permission.PermissionService.IsRunning);
                Assert.Throws<UnauthorizedAccessException>(() => Create());
            }
            finally
            {
                Environment.SetEnvironmentVariable(Permission.PermissionService.AddressSetting, null);
            }
        }

        [Fact]
        public void Without_an_address_or_a_service_there_the_endpoint_is_not_found()
        {
            Environment.SetEnvironmentVariable(Permission.PermissionService.AddressSetting, null);
            Assert.False(Permission.PermissionService.IsInstalled);
            // With no address set, the endpoint cannot be found.
            Assert.Throws<EndpointNotFoundException>(() => Create());

            // Binding to port 0 gets a free port, and stopping the listener right away leaves
            // nothing listening there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable(Permission.PermissionService.AddressSetting, $"http://127.0.0.1:{port}/PermissionService");
            try
            {
                Assert.False(Permission.PermissionService.IsRunning);
                // ThrowsAny accepts CommunicationException or any type derived from it.
                Assert.ThrowsAny<CommunicationException>(() => Create());
            }
            finally
            {
                Environment.SetEnvironmentVariable(Permission.PermissionService.AddressSetting, null);
            }
        }
    }
}
