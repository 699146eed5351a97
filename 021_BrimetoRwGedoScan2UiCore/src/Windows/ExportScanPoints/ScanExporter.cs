/*
 * Runs a point export end to end. It checks that there is something to export and an open project
 * database, and lets the user pick a format and file. It then shows the format's options if it has
 * any, loads the items' point sets, runs the format inside a progress dialog and logs the
 * throughput. Every cancel or missing precondition simply returns without a message.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi.E57;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi.Las;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi.Pts;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Tdx;
using Brimeto.Rw.Wpf.Core.FileFormats;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints {
    public static class ScanExporter {
        private static readonly ILog Logger = LogManager.GetLogger("ScanExporter");

        public static void Export(ICloud[] clouds) {
            Export(GetExportItems(clouds).ToArray());
        }

        /// <summary>
        /// TDX is offered only when every item supports it, so a single cloud in the selection
        /// removes it; the dialog's selected index is read back against this same array.
        /// </summary>
        private static ExportScansFormatBase[] GetValidExportFormats(bool isTdxSupported) {
            return isTdxSupported
                ? new ExportScansFormatBase[] {
                    new ExportLaz14Format(), new ExportLas14Format(),
                    new ExportLaz12Format(), new ExportLas12Format(),
                    new ExportTdxFormat(), new ExportE57Format(), new ExportPtsFormat()
                }
                : new ExportScansFormatBase[] {
                    new ExportLaz14Format(), new ExportLas14Format(),
                    new ExportLaz12Format(), new ExportLas12Format(),
                    new ExportE57Format(), new ExportPtsFormat()
                };
        }

        public static void Export(ExportItem[] items) {
            if (items == null || items.Length == 0 || !TryGetDatabase(out var database)) {
                return;
            }

            var formats = GetValidExportFormats(items.All(item => item.IsTdxSupported));
            // The first item's name is suggested; keeping it makes the format name each file after
            // its item instead of numbering the chosen name.
            if (!ExportDialog.ExportFile(formats, out int selectedFormat, items[0].Name, out string filename)) {
                return;
            }

            ExportScansFormatBase selectedExportFormat = formats[selectedFormat];

            if (selectedExportFormat.HasOptions) {
                var result = selectedExportFormat.ShowOptionsDialog();
                // A dialog closed without OK yields false or null, and both abort the export.
                if (!result.GetValueOrDefault()) {
                    return;
                }
            }

            Logger.InfoFormat("Starting {0} of {1} items...", selectedExportFormat.GetType().Name, items.Length);

            var sw = Stopwatch.StartNew();
            // PrepareData loads each item's point set, so the timing below covers loading as well
            // as writing.
            if (!selectedExportFormat.PrepareData(database, items, filename)) {
                Logger.Info("prepare returned false; cancel export");
                return;
            }

            // The format is handed to the progress dialog as its task; ShowDialog blocks until the
            // dialog closes.
            var dlg = new ProgressDialog(Localizer.Get("Common/Exporting"), selectedExportFormat);
            dlg.ShowDialog();

            sw.Stop();
            // Counts are in thousands: items of 1,500,000 and 500,000 points give 2000k, and an
            // 8-second export logs 250k points/second.
            double pointCount = items.Sum(s => s.PointCount) / 1000.0;
            Logger.InfoFormat("Export of {0:F0}k points finished in {1} ({2:F0}k points/second)",
                pointCount, sw.Elapsed, pointCount / sw.Elapsed.TotalSeconds);
        }

        private static IEnumerable<ExportItem> GetExportItems(ICloud[] clouds) {
            if (clouds == null) {
                yield break;
            }

            foreach (ICloud cloud in clouds) {
                yield return new ExportItem(cloud);
            }
        }

        private static bool TryGetDatabase(out Brimeto.Sde.Database database) {
            var project = IO.Project.GedoScan2Project.Current;
            if (project == null) {
                database = null;
                return false;
            }

            database = project.Database;
            return database != null;
        }
    }
}
