/*
 * Base class for every scan export format, combining a file-format entry for the save dialog with
 * the progress task that writes the data. The caller first calls ShowOptionsDialog when HasOptions
 * is true. It then calls PrepareData to store the database, items and chosen file name and to load
 * each item's point set, and only after that calls Run. FileNames and the stored properties assume
 * PrepareData has already happened.
 */
using System;
using System.IO;
using System.Threading;
using log4net;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Options;
using Brimeto.Sde;
using Brimeto.Rw.Wpf.Core.FileFormats;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats {
    public abstract class ExportScansFormatBase : FileFormat, IProgressTask {
        protected ExportScansFormatBase(string localizationKey, string fileExtension)
            : base(Localizer.Get(localizationKey), fileExtension) {
            Logger = LogManager.GetLogger(GetType());
        }

        protected ILog Logger { get; }
        protected Database Database { get; private set; }
        protected ExportItem[] ExportItems { get; private set; }
        protected string Filename0 { get; private set; }

        /// <summary>
        /// Rebuilt on every read, with one name per export item in item order.
        /// </summary>
        protected string[] FileNames => GenerateFilenames();
        public bool HasOptions => Options != null && Options.Length > 0;

        public abstract IExportScanOption[] Options { get; }
        public abstract void Run(IProgress<ProgressInfo> progressCallback, CancellationToken ct);

        public bool? ShowOptionsDialog() {
            var vm = new ExportScansOptionsViewModel(Options);
            var dialog = new ExportScansOptionsDialog {
                Owner = System.Windows.Application.Current.MainWindow,
                DataContext = vm
            };

            return dialog.ShowDialog();
        }

        /// <summary>
        /// Any item that fails to load throws out of here, so the base version never returns false;
        /// overrides may return false to cancel the export quietly.
        /// </summary>
        protected internal virtual bool PrepareData(Database db, ExportItem[] items, string filename0) {
            Database = db ?? throw new ArgumentNullException(nameof(db));
            ExportItems = items ?? throw new ArgumentNullException(nameof(items));
            Filename0 = filename0 ?? throw new ArgumentNullException(nameof(filename0));

            foreach (ExportItem item in items)
                item.LoadPointSet(db);

            return true;
        }


        private string[] GenerateFilenames() {
            int n = ExportItems.Length;
            var result = new string[n];
            FileUtils.SplitFilename(Filename0, out string path, out string basename, out string ext);

            // the item names become the file names only if the chosen name is still the first item's name;
            // otherwise the chosen name is incremented for each item
            bool autoGenerate = ExportItems.Length > 0 && ExportItems[0].Name == basename;

            // With a chosen base name of ScanA and items ScanA and ScanB, the files become ScanA
            // and ScanB in the chosen folder with the chosen extension. With a base name of
            // Export, the first file is Export and each later one uses StringExtensions.Increment
            // of the previous name.
            for (int i = 0; i < n; ++i) {
                if (autoGenerate) {
                    basename = ExportItems[i].Name;
                    result[i] = Path.Combine(path, basename + ext);
                } else {
                    result[i] = Path.Combine(path, basename + ext);
                    basename = StringExtensions.Increment(basename);
                }
            }

            return result;
        }
    }
}
