using System.IO;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.Core;

// the settings are shared by every test class, so the classes run one after another
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// The program loads its settings once at start; here they come from temporary files, once per
/// process (a second Load fails), and every test sets the values it relies on.
/// </summary>
internal static class TestSettings
{
    static TestSettings()
    {
        var dir = Directory.CreateTempSubdirectory("settings").FullName;
        AppSettings.Load(Path.Combine(dir, "GedoScanOffice2.ini"));
        WpfCoreSettings.Load(Path.Combine(dir, "Core.ini"));
    }

    internal static void Load()
    {
    }
}
