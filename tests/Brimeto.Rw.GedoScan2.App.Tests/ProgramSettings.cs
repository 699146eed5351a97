using System.IO;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.Core;

namespace Brimeto.Rw.GedoScan2.App.Tests
{
    /// <summary>
    /// The program loads its settings once at start (a second load registers the same keys again);
    /// the tests load them once, from a temporary folder.
    /// </summary>
    internal static class ProgramSettings
    {
        static ProgramSettings()
        {
            var dir = Directory.CreateTempSubdirectory("settings").FullName;
            AppSettings.Load(Path.Combine(dir, "GedoScanOffice2.ini"));
            WpfCoreSettings.Load(Path.Combine(dir, "Core.ini"));
        }

        public static void Load()
        {
        }
    }
}
