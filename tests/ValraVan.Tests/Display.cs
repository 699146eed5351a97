using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

// Mono's Windows Forms serves one UI thread at a time: the tests of this assembly run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ValraVan.Tests
{
    /// <summary>
    /// Windows Forms under Mono needs an X display: where none is set, an Xvfb server is started
    /// for the test run and DISPLAY points at it. A connection held open from the start keeps the
    /// server up while Windows Forms connects and disconnects; the server ends (-terminate) when the
    /// test process and so that connection closes.
    /// </summary>
    internal static class Display
    {
        private static readonly object Gate = new object();
        private static Process _server;
        private static IntPtr _connection;

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);

        public static void Ensure()
        {
            lock (Gate)
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) return;
                var start = new ProcessStartInfo("Xvfb", "-displayfd 1 -terminate -nolisten tcp -screen 0 1024x768x24")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                _server = Process.Start(start);
                var display = ":" + _server.StandardOutput.ReadLine().Trim();
                _connection = XOpenDisplay(display);
                Environment.SetEnvironmentVariable("DISPLAY", display);
            }
        }
    }
}
