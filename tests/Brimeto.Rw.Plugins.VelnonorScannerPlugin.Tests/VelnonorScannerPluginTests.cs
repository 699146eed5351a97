using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Plugins.VelnonorScannerPlugin.Impl;
using IQOPENLib;
using LSSDKLib;
using Xunit;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin.Tests
{
    // The plug-in sets placeholder licence strings on the SDK objects, which the SDK stand-in
    // (stubs/VelnonorSdk) refuses. The tests of the reading and the scan session begin behind that
    // check: they create the stand-in's SDK objects themselves, without the licence step, and hand
    // them to the plug-in's SDK contexts; the reader gets its opened context the way LoadScan stores
    // it. All tests share the plug-in's static dispatcher thread, so they stay in one class and
    // dispose no reader or scan control (that would end the dispatcher).
    public class VelnonorScannerPluginTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own uniquely named
        /// folder.
        /// </summary>
        readonly string _root = Directory.CreateTempSubdirectory("fls").FullName;

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// The shared dispatcher on whose thread the SDK contexts are created.
        /// </summary>
        static DispatcherThread.DispatcherThread Dispatcher => VelnonorPluginManagement.LazyDispatcher.Value;

        /// <summary>
        /// GetField returns null if the field is renamed, and the later GetValue and SetValue calls
        /// then throw.
        /// </summary>
        static readonly FieldInfo ContextField = typeof(VelnonorScanReader).GetField("_context", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Releases only the opened SDK context stored in the reader and leaves the reader itself
        /// undisposed.
        /// </summary>
        static void Close(VelnonorScanReader reader) => ((IDisposable)ContextField.GetValue(reader)).Dispose();

        static VelnonorScanReader OpenBehindLicence(string file, bool hiRes)
        {
            var reader = new VelnonorScanReader();
            // DispatchAndWait runs the constructor on the dispatcher thread and returns the
            // context it builds.
            var context = Dispatcher.DispatchAndWait(() => new VelnonorOpenContext(Dispatcher, new iQLibIfClass(), file, hiRes));
            ContextField.SetValue(reader, context);
            // This flag selects the reflection scaling: false gives 8-bit values shifted by 8,
            // true gives 11-bit values shifted by 5, as the tests below check.
            typeof(VelnonorScanReader).GetField("_hiResReflection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reader, hiRes);
            return reader;
        }

        string WriteScan()
        {
            // The scan file sits in a folder of the same name, where EnumerateScans finds it.
            var folder = Directory.CreateDirectory(Path.Combine(_root, "Scan007.fls")).FullName;
            var file = Path.Combine(folder, "Scan007.fls");
            File.WriteAllText(file, string.Join("\n",
                "VELNONOR-STANDIN",
                "Attr<String>{", "Name \"ScannerSerNo\"", "Value \"LS042\"", "}",
                "Attr<String>{", "Name \"ScannerType\"", "Value \"Photon\"", "}",
                "scan 2 3 1",
                "trigger 900",
                "col 1000 3000",
                "1 2 3 2047", "4 5 6 1024", "7 8 9 16",
                "col 5000 4000",
                "-1 -2 -3 2047", "-4 -5 -6 8", "-7 -8 -9 16"));
            return file;
        }

        [Fact]
        public void ReaderReadsAScanFileIntoPoints()
        {
            var file = WriteScan();
            var reader = new VelnonorScanReader();
            var scan = reader.EnumerateScans(_root).Single();
            Assert.Equal(file, scan.FileName);
            // The index 7 comes from the name Scan007.
            Assert.Equal(7, scan.ScanFileIndex);

            // Enumerating scans needs no SDK, but reading points does, so the reader is replaced
            // by one opened behind the licence check.
            reader = OpenBehindLicence(file, false);
            try
            {
                // One scan line of two columns with three rows each gives six points per line.
                Assert.Equal(1, reader.GetNumberScanLines());
                Assert.Equal(6, reader.GetNumberScanPointsPerLine());
                Assert.Equal(new[] { 900L }, reader.GetTriggerTimes());
                Assert.True(reader.TryGetSerialNo(out var serial));
                Assert.Equal("LS042", serial);
                Assert.True(reader.TryGetScannerType(out var type));
                Assert.Equal("Photon", type);

                var points = reader.EnumerateScanPoints().ToList();
                Assert.Equal(6, points.Count);
                // first half: times rise from tFirst to tLast; (x, y, z) -> (y, -x, z); 8-bit reflection << 8
                Assert.Equal(new[] { 1000L, 2000L, 3000L, 4000L, 4500L, 5000L }, points.Select(p => p.Timestamp));
                // Row "1 2 3" becomes (2, −1, 3) under the axis swap.
                Assert.Equal(2.0, points[0].X);
                Assert.Equal(-1.0, points[0].Y);
                Assert.Equal(3.0, points[0].Z);
                // 0xFF00 is 255 << 8, the highest 8-bit value, coming from the row's 2047.
                Assert.Equal(0xFF00, points[0].ReflectionHiRes);
                // second half runs backwards when tFirst > tLast: its last row comes first
                Assert.Equal(-8.0, points[3].X);
                Assert.Equal(7.0, points[3].Y);
            }
            finally
            {
                Close(reader);
            }
        }

        [Fact]
        public void HiResReflectionUsesElevenBits()
        {
            // With high resolution the 11-bit value keeps all its bits: 2047 << 5 = 65504 and 1024
            // << 5 = 32768.
            var reader = OpenBehindLicence(WriteScan(), true);
            var points = reader.EnumerateScanPoints().ToList();
            Assert.Equal(2047 << 5, points[0].ReflectionHiRes);
            Assert.Equal(1024 << 5, points[1].ReflectionHiRes);
            Close(reader);
        }

        [Fact]
        public void QualitiesComeFromTheIniBesideTheEntryAssembly()
        {
            // AvailableQualities is read afresh on each call, so the ini written after the first
            // read changes the second result.
            var control = new VelnonorXScanControl();
            var defaults = control.AvailableQualities.ToList();
            // The ini sits next to the entry assembly under the same name and is deleted in the
            // finally block, so later reads see the defaults again.
            var ini = Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".ini");
            // Entries are separated by ";" and fields by ",", and quotes let a name contain a
            // comma, as "Fine, slow" shows.
            File.WriteAllText(ini, "[ScannerVelnonor]\nQualities=\"Fine, slow\",16,1,2;Coarse,32,1,1\n");
            try
            {
                Assert.Equal(new[] { "Fine, slow", "Coarse" }, control.AvailableQualities.Select(q => q.LocalizationXPath));
            }
            finally
            {
                File.Delete(ini);
            }
            // Without an ini, four default qualities are offered.
            Assert.Equal(4, defaults.Count);
        }

        [Fact]
        public void TheSdkRefusesThePluginsLicenceStrings()
        {
            var file = WriteScan();
            var reader = new VelnonorScanReader();
            var ex = Assert.Throws<COMException>(() => reader.LoadScan(RawScan.FromSingleFile(file)));
            // The failed load surfaces as a COMException with this HRESULT and leaves
            // IsProperlyInstalled false.
            Assert.Equal(unchecked((int)0x80040112), ex.HResult);
            Assert.False(reader.IsProperlyInstalled);

            var control = new VelnonorXScanControl();
            Assert.Throws<COMException>(() => control.Connect(IPAddress.Loopback));
            // A failed Connect leaves the control Offline.
            Assert.Equal(ScannerState.Offline, control.Status);
        }

        [Fact]
        public void AScanSessionRecordsPointsThatTheReaderReads()
        {
            var sdk = new ScanCtrlSDKClass { RemoteScanStoragePath = _root };
            var ctx = new VelnonorControlContext(sdk);
            Assert.Equal(ScannerState.Offline, ctx.GetStatus());

            ctx.Connect("127.0.0.1");
            Assert.True(ctx.IsConnected);
            ctx.ScanResolution = VelnonorScanResolution.SR_16;
            ctx.ScanRate = VelnonorScanRate.SR_1;
            ctx.NoiseCompression = VelnonorNoiseCompression.CompressBy4;
            ctx.SetScanBaseName("Tunnel");
            // StartScan only arms the scanner (Ready); recording begins with the start trigger
            // simulated below.
            ctx.StartScan();
            Assert.Equal(ScannerState.Ready, ctx.GetStatus());
            sdk.recordScan(); // the start trigger
            Assert.Equal(ScannerState.Recording, ctx.GetStatus());
            sdk.pauseScan(); // the stop trigger
            Assert.Equal(ScannerState.Ready, ctx.GetStatus());
            ctx.StopScan();
            // The base name "Tunnel" becomes the remote directory, which holds Tunnel001.fls.
            Assert.True(ctx.RemoteDirectoryExists("Tunnel"));
            Assert.True(ctx.GetRemainingSpace() > 0);
            // Once the session has ended, a second StopScan throws.
            Assert.Throws<InvalidOperationException>(() => ctx.StopScan());

            var scan = new VelnonorScanReader().EnumerateScans(Path.Combine(_root, "Tunnel")).Single();
            Assert.Equal(1, scan.ScanFileIndex);

            // the session as the scan control reports it, over the same SDK context
            var control = new VelnonorXScanControl();
            // The control's lazy context is replaced by one already holding ctx, so no licence
            // step runs.
            typeof(VelnonorScanControl).GetField("_lazyVelnonorCtrlContext", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(control, new Lazy<VelnonorControlContext>(ctx));
            var session = control.GetScanSessionInformation("Tunnel");
            Assert.Equal(scan.FileName, session.FileName);
            Assert.Equal(new[] { Path.Combine("Tunnel001.fls", "Tunnel001.fls") }, session.RelativeFilePaths);
            // A base name that has no recording yields null.
            Assert.Null(control.GetScanSessionInformation("Bridge"));

            var reader = OpenBehindLicence(scan.FileName, false);
            // 40960 / (16 * 2) points per turn, one recorded scan line
            var points = reader.EnumerateScanPoints().ToList();
            Assert.Equal(1280, points.Count);
            Assert.All(points, p => Assert.Equal(3.0, Math.Sqrt(p.X * p.X + p.Z * p.Z), 3));
            Close(reader);
        }
    }
}
