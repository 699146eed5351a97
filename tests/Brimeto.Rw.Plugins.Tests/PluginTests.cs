/*
 * Covers the plug-in infrastructure. PluginBroker discovers reader and control plug-ins in
 * subfolders of a search path, ScannerSyncService matches trolley triggers to scanner triggers,
 * and RawScan de-duplicates its file list. The broker test sets PluginSearchPath and the Logger
 * callback before Initialize, then looks up readers and controls per scanner type through
 * Instance. Setting the path again after initialization throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Plugins.Utils;
using Xunit;

namespace Brimeto.Rw.Plugins.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Broker_loads_the_readers_from_plugins_subfolders_by_scanner_type()
        {
            var root = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
            // Each plug-in DLL is copied from the test's output folder into its own subfolder
            // under the search root.
            foreach (var (sub, dll) in new[]
                     {
                         ("GScannerReader", "Brimeto.Rw.Plugins.GScannerReaderPlugin.dll"),
                         ("CaldeBex", "Brimeto.Rw.Plugins.CaldeBexPlugin.dll"),
                         ("Velnonor", "Brimeto.Rw.Plugins.VelnonorScannerPlugin.dll")
                     })
            {
                var folder = Directory.CreateDirectory(Path.Combine(root, sub)).FullName;
                File.Copy(Path.Combine(AppContext.BaseDirectory, dll), Path.Combine(folder, dll));
            }
            var log = new List<string>();
            // the program routes the levels by its own spellings of them
            Logger.LogAction = (level, message) => { if (level == LogLevel.INFORMATION) log.Add(message); };

            // The path must be set before Initialize; the last assertion shows it cannot be
            // changed afterwards.
            PluginBroker.PluginSearchPath = root;
            PluginBroker.Initialize();

            // the pattern "*plugin.dll" finds "...ReaderPlugin.dll" whatever the file system's case rules;
            // a measurement's geometry (here its template) names the model, the plug-ins their own
            // names of it
            var reader = PluginBroker.Instance.GetScanReaderFor(ScanGeometry.FromTemplate(ScannerType.BrimetoGX50).ScannerType);
            Assert.Equal("GScannerReader", reader.GetType().Name);
            Assert.Equal("BrimetoGX50", reader.Type.ToString());
            // Discovery of each reader is logged at information level, which the captured log list
            // lets the test check.
            Assert.Contains("MEF found IScanReader 'BrimetoGX50'", log);
            Assert.Equal("TzfReader", PluginBroker.Instance.GetScanReaderFor(ScanGeometry.FromTemplate(ScannerType.BrimetoTX8).ScannerType).GetType().Name);
            Assert.Equal(ScannerType.BrimetoTX8, PluginBroker.Instance.GetScanReaderFor(ScannerType.BrimetoTX8).Type);
            // both Velnonor models are read by the one reader and driven by their own controls
            Assert.Equal("VelnonorScanReader", PluginBroker.Instance.GetScanReaderFor(ScannerType.VelnonorS).GetType().Name);
            Assert.Equal("VelnonorSScanControl", PluginBroker.Instance.GetScanControlFor(ScannerType.VelnonorS).GetType().Name);
            Assert.Equal("VelnonorXScanControl", PluginBroker.Instance.GetScanControlFor(ScannerType.VelnonorX).GetType().Name);

            // A type that no plug-in handles yields null rather than an exception; the GX50 has a
            // reader but no control.
            Assert.Null(PluginBroker.Instance.GetScanReaderFor(ScannerType.TS15));
            Assert.Null(PluginBroker.Instance.GetScanControlFor(ScannerType.BrimetoGX50));
            Assert.Throws<InvalidOperationException>(() => PluginBroker.PluginSearchPath = root);
        }

        [Fact]
        public void Trolley_triggers_are_mapped_onto_the_drifting_scanner_clock()
        {
            // scanner clock = trolley clock + 5 s, running 0.02 % fast from the first trigger on;
            // one stray scanner trigger
            var trolley = new long[] { 10000000, 20000000, 30000000, 40000000, 50000000 };
            // The scanner time is 5000000 + t + 0.0002·(t − 10000000). At t = 60000000 it gives
            // 65010000.
            Func<long, long> scannerTime = t => 5000000 + t + (long)((t - 10000000) * 0.0002);
            // The stray trigger at 42500000 falls between the mapped triggers 35004000 and
            // 45006000 and must match nothing.
            var scanner = trolley.Select(scannerTime).Concat(new long[] { 42500000 }).ToArray();

            var offset = ScannerSyncService.ComputeTrolleyOffset(trolley.Select(t => new TrolleyTriggerSignal(t, true)).ToArray(), scanner);

            // All five trolley triggers pair with scanner triggers, and the stray one is left out
            // of the count.
            Assert.Equal(5, offset.MatchingNumberOfSignals);
            Assert.InRange(offset.RootMeanSquaredError, 0, 0.01);
            // 60000000 lies past the last trigger, so this checks extrapolation of the fitted
            // drift to within ±2.
            Assert.InRange(offset.TrolleyTime2ScannerTime(60000000) - scannerTime(60000000), -2, 2);
        }

        [Fact]
        public void Raw_scan_counts_a_file_listed_twice_once()
        {
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rawscan-" + Guid.NewGuid().ToString("N"))).FullName;
            var scan = Path.Combine(root, "scan.fls");
            var part = Path.Combine(root, "scan.part");
            File.WriteAllBytes(scan, new byte[100]);
            File.WriteAllBytes(part, new byte[20]);

            // The main file is listed twice; the result keeps each path once, relative to the
            // root.
            var raw = new RawScan(root, scan, 0, new[] { scan, part, scan });

            Assert.Equal(new[] { "scan.fls", "scan.part" }, raw.RelativeFilePaths);
            // 100 + 20 bytes, because the duplicate entry is not counted again.
            Assert.Equal(120, raw.SizeInBytes);
            Directory.Delete(root, true);
        }
    }
}
