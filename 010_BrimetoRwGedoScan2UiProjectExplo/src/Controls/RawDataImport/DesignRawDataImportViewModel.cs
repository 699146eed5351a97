/*
 * Supplies design-time data for the import screen. The view's d:DesignInstance creates this
 * subclass, which passes null to the base constructor and fills Measurements with ten fixed rows.
 * GenerateRow turns each row's arguments into an entry view model over a fake measurement and adds
 * the requested number of ScanMock scans. Unless told not to, it also attaches a
 * ScanReaderPluginMock. The mocks implement the scanner plugin interfaces with empty or fixed
 * results, so no scanner software or scan files are needed to render the grid.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.ScanReaderPlugin;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport
{
    public class DesignRawDataImportViewModel : RawDataImportViewModel
    {
        public DesignRawDataImportViewModel()
            : base(null)
        {
            // The rows cover all three DataStatus values, four IMU content statuses and every
            // plugin case: installed (the default true), not installed (false) and no plugin at
            // all (null).
            Measurements.Add(GenerateRow("Absolut45-aufwärts", 28, true, ImuContentStatus.NotRequired));
            Measurements.Add(GenerateRow("Absolut90-1", 44, true, ImuContentStatus.NotRequired, null));
            Measurements.Add(GenerateRow("Absolut90-2", 31, true, ImuContentStatus.NotRequired, false));
            Measurements.Add(GenerateRow("Soll45-abwärts", 18, false, ImuContentStatus.NotRequired));
            // With zero scans and isNew false, the Status is Empty. With the default installed
            // plugin, the row style selector then disables this row unless CannotProcess is true.
            Measurements.Add(GenerateRow("Soll90-abwärts", 0, false, ImuContentStatus.NotRequired));
            Measurements.Add(GenerateRow("Soll90-aufwärts", 0, false, ImuContentStatus.NotRequired));
            Measurements.Add(GenerateRow("Soll45-aufwärts", 25, false, ImuContentStatus.NotRequired));
            Measurements.Add(GenerateRow("GIMS-01", 50, true, ImuContentStatus.Complete));
            Measurements.Add(GenerateRow("GIMS-02", 50, true, ImuContentStatus.Partial));
            Measurements.Add(GenerateRow("GIMS-03", 50, true, ImuContentStatus.MissingFile));
        }

        /// <summary>
        /// Status follows from isNew and scans. isNew true gives NewScans; otherwise 18 scans give
        /// ExistingMeasurement and 0 scans give Empty. A null plugin leaves ScanReaderPlugin unset.
        /// </summary>
        private static RawDataImportEntryViewModel GenerateRow(string name, int scans, bool isNew, ImuContentStatus imu, bool? plugin = true)
        {
            var geometry = new ScanGeometry(new[] { new ScanGeometryDevice() });
            var trolleyData = new Brimeto.Rw.IO.Trolley.TrolleyData(new Brimeto.Rw.IO.Trolley.ITrolleyItem[]
                                                                    {
                                                                        new Brimeto.Rw.IO.Trolley.Items.TrolleySynchronizationPoint("los", 123, 0),
                                                                        new Brimeto.Rw.IO.Trolley.Items.TrolleySynchronizationPoint("und aus", 999, 40)
                                                                    });
            // Uses the two-argument constructor, which skips the null-IMU check, so Complete or
            // Partial survives without any IMU metadata; the public constructor would turn it into
            // CorruptFile. IsCheckedForImport is assigned while Status still has its default
            // NewScans, so its IsEnabled guard depends only on CannotProcess at that point.
            var row = new RawDataImportEntryViewModel(
                new IO.RawDataImport.GedoScanMeasurement(string.Empty, name, "sca.geo", name + "Trolley.csv", geometry, trolleyData),
                imu)
                {
                    IsCheckedForImport = isNew,
                    Status = isNew ? RawDataImportEntryViewModel.DataStatus.NewScans : scans > 0 ? RawDataImportEntryViewModel.DataStatus.ExistingMeasurement : RawDataImportEntryViewModel.DataStatus.Empty
                };
            // Each ScanMock is named name-i, so 50 scans for GIMS-01 run from GIMS-01-0 to
            // GIMS-01-49. The grid shows only the resulting count.
            for (var i = 0; i < scans; i++)
            {
                row.RawScans.Add(new ScanMock(name + "-" + i, i));
            }

            if (plugin.HasValue)
            {
                row.ScanReaderPlugin = new ScanReaderPluginMock(plugin.Value);
            }

            return row;
        }

        /// <summary>
        /// Gives the row a plugin view model whose reader reports the given IsProperlyInstalled
        /// flag. This flag is the value the row style selector checks; the scanner type passed to
        /// the base is always TimeOfFlight.
        /// </summary>
        internal class ScanReaderPluginMock : ScanReaderPluginViewModel
        {
            public ScanReaderPluginMock(bool properlyInstalled)
                : base(ScannerType.TimeOfFlight, new ScanReaderMock { IsProperlyInstalled = properlyInstalled })
            {
            }

            /// <summary>
            /// Every member returns an empty sequence, null, false or a fixed value, and none of
            /// them touches the file system.
            /// </summary>
            internal sealed class ScanReaderMock : Brimeto.Rw.Plugins.ScannerPlugins.IScanReader
            {
                public Brimeto.Rw.Core.Devices.Scanners.ScannerType Type => default;

                public bool IsProperlyInstalled { get; set; }

                public string InstalledVersion { get; set; }

                public bool Install() => false;

                public void EnsureProperlyInstalled()
                {
                }

                public IEnumerable<Brimeto.Rw.Plugins.ScannerPlugins.IRawScan> EnumerateScans(string path)
                {
                    yield break;
                }

                public IEnumerable<Brimeto.Rw.Plugins.ScannerPlugins.IRawScan> EnumerateScans(string path, string filenamePrefix)
                {
                    yield break;
                }

                public System.IDisposable LoadScan(Brimeto.Rw.Plugins.ScannerPlugins.IRawScan scan) => null;

                public System.IDisposable LoadScan(Brimeto.Rw.Plugins.ScannerPlugins.IRawScan scan, bool hiResReflection) => null;

                public long[] GetTriggerTimes()
                {
                    return System.Array.Empty<long>();
                }

                public long GetNumberScanPoints() => GetNumberScanLines() * GetNumberScanPointsPerLine();

                public int GetNumberScanLines() => 1234;

                public int GetNumberScanPointsPerLine() => 8096;

                public bool TryGetSerialNo(out string serial)
                {
                    serial = "mock no. 0000001";
                    return true;
                }

                public bool TryGetFirmwareVersion(out string firmwareVersion)
                {
                    firmwareVersion = "2029-futuristic";
                    return true;
                }

                public bool TryGetScannerType(out string scannerName)
                {
                    scannerName = "mock-o-matic";
                    return true;
                }

                public System.Collections.Generic.IEnumerable<Brimeto.Rw.Plugins.Models.RawScanPoint> EnumerateScanPoints()
                {
                    yield break;
                }

                public void Dispose()
                {
                }
            }
        }

        internal class ScanMock : Brimeto.Rw.Plugins.ScannerPlugins.IRawScan
        {
            public ScanMock(string name, int index)
            {
                Name = name;
                ScanFileIndex = index;
                // DeviceId alternates by index parity: even indexes map to 0 and odd ones to 1.
                DeviceId = index % 2;
            }

            public string Name { get; }

            public int DeviceId { get; }

            public int ScanFileIndex { get; }

            public string RootPath { get; set; }

            public string FileName { get; set; }

            public string[] RelativeFilePaths { get; set; }

            public long SizeInBytes { get; set; }
        }
    }
}
