/*
 * Opens a URL in the user's browser on Windows, macOS or Linux. Launch picks the launcher by OS.
 * On Windows it tries three launchers in turn: the default browser's executable from the registry,
 * then `start`, then `cmd.exe /C start`. Any failure that gets past these launchers surfaces as
 * one generic exception. On any other OS nothing is launched and no error is raised.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;

namespace Brimeto.ID.Desktop
{
    [ExcludeFromCodeCoverage]
    internal class Browser : IBrowser
    {
        /// <summary>
        /// The catch discards the original error, so callers only ever see the fixed "Unable to
        /// launch the native browser" message.
        /// </summary>
        public void Launch(Uri url, BrowserPreferences preferences)
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    LaunchOnWindows(url, preferences);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    LaunchOnMac(url);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    LaunchOnLinux(url);
                }
            }
            catch
            {
                throw new Exception("Unable to launch the native browser");
            }
        }

        /// <summary>
        /// Falls back one launcher at a time. A missing registry entry or a failed Process.Start
        /// drops to `start`; if that also throws, `cmd.exe` runs `start` with an empty title
        /// argument, so the quoted URL is not taken as the window title.
        /// </summary>
        private void LaunchOnWindows(Uri url, BrowserPreferences preferences)
        {
            try
            {
                try
                {
                    var browserPath = DefaultWindowsBrowserPath;
                    if (string.IsNullOrEmpty(browserPath))
                    {
                        throw new Exception("Browser not found");
                    }

                    var windowSettings = new StringBuilder();
                    // The match is ordinal and case-sensitive, so the new-window flag is only
                    // added when the executable path contains one of these exact lowercase names.
                    bool isBrowserSupportWindowSettings = browserPath.Contains("chrome") || browserPath.Contains("firefox") || browserPath.Contains("msedge") || browserPath.Contains("iexplorer");
                    if (isBrowserSupportWindowSettings)
                    {
                        if (preferences != null && preferences.NewWindow)
                        {
                            windowSettings.Append("--new-window ");
                        }
                    }

                    // The URL is quoted so characters such as & or spaces reach the browser as one
                    // argument.
                    windowSettings.Append("\"" + url.AbsoluteUri + "\"");
                    System.Diagnostics.Process.Start(browserPath, windowSettings.ToString());
                }
                catch
                {
                    System.Diagnostics.Process.Start("start", "\"" + url.AbsoluteUri + "\"");
                }
            }
            catch
            {
                System.Diagnostics.Process.Start("cmd.exe", "/C start \"\" \"" + url.AbsoluteUri + "\"");
            }
        }

        private void LaunchOnMac(Uri url)
        {
            System.Diagnostics.Process.Start("open", "\"" + url.AbsoluteUri + "\"");
        }

        private void LaunchOnLinux(Uri url)
        {
            System.Diagnostics.Process.Start("xdg-open", "\"" + url.AbsoluteUri + "\"");
        }

        /// <summary>
        /// Reads the ProgId the user chose for https links, or falls back to the "https" ProgId
        /// when that key is absent. It then takes the executable from that ProgId's open command.
        /// </summary>
        private string DefaultWindowsBrowserPath
        {
            get
            {
                var progId = "https";
                var key = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\https\UserChoice";
                using (var userChoiceKey = Registry.CurrentUser.OpenSubKey(key))
                {
                    if (userChoiceKey != null)
                    {
                        progId = userChoiceKey.GetValue("ProgId") as string;
                    }
                }
                using (var pathKey = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command"))
                {
                    if (pathKey != null)
                    {
                        string path = pathKey.GetValue(string.Empty) as string;
                        if (!string.IsNullOrEmpty(path))
                        {
                            // For a command such as "C:\Apps\b.exe" --url "%1", splitting on
                            // quotes gives index 1, C:\Apps\b.exe. An unquoted C:\b.exe %1 instead
                            // yields the first space-separated token, C:\b.exe.
                            if (path.First() == '"')
                            {
                                return path.Split('"')[1];
                            }
                            else
                            {
                                return path.Split(' ')[0];
                            }

                        }
                    }
                }
                // Returning null makes LaunchOnWindows throw, which moves on to the `start`
                // fallback.
                return null;
            }
        }
    }
}
