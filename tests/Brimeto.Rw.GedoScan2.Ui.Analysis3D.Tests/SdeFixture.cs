using System;
using System.IO;
using Brimeto.Sde;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// The scan data engine holds one open database per process, so the tests that use it run
    /// one after another in this collection. The settings, loadable once per process, come from
    /// fresh files (their defaults).
    /// </summary>
    [CollectionDefinition(Name)]
    public class SdeFixture
    {
        public const string Name = "SDE";

        private static readonly Lazy<bool> Initialized = new(() =>
        {
            SdeContext.Initialize(NullLoggerFactory.Instance);
            var dir = Directory.CreateTempSubdirectory("a3dsettings").FullName;
            Brimeto.Rw.GedoScan2.Ui.Core.AppSettings.Load(Path.Combine(dir, "GedoScanOffice2.ini"));
            Brimeto.Rw.Wpf.Core.WpfCoreSettings.Load(Path.Combine(dir, "Core.ini"));
            return true;
        });

        /// <summary>The settings alone, for tests that read unit styles but open no database.</summary>
        public static void LoadSettings() => _ = Initialized.Value;

        public static SdeContext Open(string dir)
        {
            _ = Initialized.Value;
            return SdeContext.OpenOrCreate(Path.Combine(dir, "sde.sdb"));
        }

        public static ScanId WriteScan(Database db, params (double X, double Y, double Z)[] points)
        {
            using var stream = new ScanStream2(db, 16);
            foreach (var p in points)
            {
                stream.AddPoint(p.X, p.Y, p.Z, 1f, 10, 20, 30);
            }
            return stream.Close();
        }
    }
}
