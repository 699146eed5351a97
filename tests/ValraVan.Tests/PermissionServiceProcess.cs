using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ValraVan.Tests
{
    /// <summary>
    /// The permission service stand-in (stubs/PermissionService, refuses every start), started
    /// with dotnet on a free port of 127.0.0.1. Address is the value for the setting
    /// BRIMETO_PERMISSION_SERVICE_URL; Log holds the operations the service answered.
    /// </summary>
    internal sealed class PermissionServiceProcess : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _log = new List<string>();
        private readonly Thread _reader;

        public PermissionServiceProcess()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            var root = output;
            while (!File.Exists(Path.Combine(root.FullName, "GedoScan2.sln")))
            {
                root = root.Parent;
            }

            // bin/<Configuration>/net48 of the test project
            var configuration = output.Parent.Name;
            var dll = Path.Combine(root.FullName, "stubs", "PermissionService", "bin", configuration, "net10.0", "PermissionService.dll");
            var url = "http://127.0.0.1:" + port;
            _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls " + url)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // The first line announces the server once it listens.
            _process.StandardOutput.ReadLine();
            _reader = new Thread(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null)
                {
                    lock (_log) _log.Add(line);
                }
            }) { IsBackground = true };
            _reader.Start();
            Address = url + "/PermissionService";
        }

        public string Address { get; }

        public string[] Log
        {
            get
            {
                // The service writes its line before it answers; a moment lets the reader catch up.
                Thread.Sleep(200);
                lock (_log) return _log.ToArray();
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }

            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
