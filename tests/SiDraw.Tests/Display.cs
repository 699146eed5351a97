using System;
using System.Diagnostics;

namespace SiDraw.Tests
{
    /// <summary>
    /// Windows Forms under Mono needs an X display: where none is set, an Xvfb server is started
    /// for the test run and DISPLAY points at it; it ends when the test process closes its
    /// connection.
    /// </summary>
    internal static class Display
    {
        private static readonly object Gate = new object();
        private static Process _server;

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
                var number = _server.StandardOutput.ReadLine();
                Environment.SetEnvironmentVariable("DISPLAY", ":" + number.Trim());
            }
        }
    }
}
