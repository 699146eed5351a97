/*
 * Lets the user name a reference point file and run a command that reads its points, has the
 * parent tool measure them asynchronously, and writes the results to a CSV file picked in a save
 * dialog. The command is enabled only while the path names an existing file. The parent's busy
 * flag stays set from the start of a run until it ends or is abandoned.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.SmoothnessInspector.Controls
{
    /// <summary>
    /// File inspection view model.
    /// </summary>
    public class FileInspectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the track, analysis, measuring and export, and holds the busy flag this panel
        /// sets.
        /// </summary>
        private readonly SmoothnessInspectorTool _parent;
        private string _coordinateFile;
        /// <summary>
        /// Created on first read, so every binding receives the same command instance.
        /// </summary>
        private AsyncCommandBase _measureCommand;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FileInspectionViewModel(SmoothnessInspectorTool inspector)
        {
            _parent = inspector;
        }

        /// <summary>
        /// The reference point file.
        /// </summary>
        public string CoordinateFile
        {
            get => _coordinateFile;
            set
            {
                if (_coordinateFile != value)
                {
                    _coordinateFile = value;
                    OnPropertyChanged(nameof(CoordinateFile));
                }
            }
        }

        /// <summary>
        /// Command to measure a list of coordinate points.
        /// </summary>
        public AsyncCommandBase MeasureCommand => _measureCommand ??= new DelegateAsyncCommand(MeasureExecuteAsync, MeasureCanExecute, nameof(MeasureCommand))
                .ListenOn(this, vm => vm.CoordinateFile);

        private bool MeasureCanExecute(object parameter)
        {
            return File.Exists(CoordinateFile);
        }

        private async Task MeasureExecuteAsync(object parameter, CancellationToken token)
        {
            // Without a primary track and an active analysis nothing runs, and the busy flag is
            // left untouched.
            if (_parent?.PrimaryTrack is null || _parent?.ActiveAnalysis is null)
            {
                return;
            }
            _parent.IsBusy = true;

            // Cancelling the save dialog clears the busy flag and returns before the point file is
            // read.
            var export = ExportDialog.ExportFile("CSV files|*.csv", out var filename);
            if (export == false)
            {
                _parent.IsBusy = false;
                return;
            }

            // The finally block clears the busy flag even if reading, measuring or exporting
            // throws, or the token cancels the wait.
            try
            {
                var points = ReferencePointsReader.ReadReferencePoints(CoordinateFile);
                var results = await _parent.GetMeasurementsAsync(points, token);
                _parent.Export(filename, results);
            }
            finally
            {
                _parent.IsBusy = false;
            }
        }
    }
}
