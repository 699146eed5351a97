/*
 * Represents one shape tracing line file as a selectable project tree node that implements both
 * IShapeTracingLine and ILineObject. Once the base class hands over the file stream,
 * ShapeTracingLine holds the parsed line, and the feature code and track name stay null until
 * then. Selecting the node also selects its analysis node. Removal goes through LinesService. DXF
 * export also goes through LinesService, while CSV export is written here point by point using the
 * configured separator and distance units.
 */
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.IO.Track.Lines;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.IO;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using System;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.Wpf.Core.Localization;
using System.IO;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.ShapeTracingLines
{
    public class ShapeTracingLineNodeViewModel
        : ObservableFileLoaderTreeViewItemViewModel, IShapeTracingLine, ILineObject
    {
        /// <summary>
        /// The analysis is fixed for the node's lifetime, and its header together with Header
        /// identifies the line when it is removed.
        /// </summary>
        public ShapeTracingLineNodeViewModel(string fileName, string fullPath, IAnalysis3D analysis3D)
            : base(fileName, fullPath)
        {
            Analysis3D = analysis3D;
            base.PropertyChanged += OnPropertyChanged;
            CanBeSelected = true;
        }

        /// <summary>
        /// Selection propagates upward only: when this node becomes selected and its analysis is an
        /// Analysis3DNodeViewModel, that node is selected too, while deselecting this node leaves
        /// the analysis untouched.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if(args.PropertyName != "IsSelected") return;
            if(this.Analysis3D is not Analysis3DNodeViewModel a3dvm) return;
            if (IsSelected)
                a3dvm.IsSelected = true;
        }

        #region Properties

        public const string DefaultFileExtension = ".sl";
        private ShapeTracingLine _line;

        public ShapeTracingLine ShapeTracingLine
        {
            get => _line;
            // Assigning the same reference raises no notification.
            set
            {
                if (_line == value) return;
                _line = value;
                OnPropertyChanged("ShapeTracingLine");
            }
        }

        public ILine Line => ShapeTracingLine;

        public string Analysis3DHeader => Analysis3D.Header;

        public string TrackHeader => ShapeTracingLine?.ReferenceTrackName;

        public IAnalysis3D Analysis3D { get; }

        public string FeatureCode => ShapeTracingLine?.FreatureCode;


        #endregion //Properties

        /// <summary>
        /// Parses the whole stream into a line, and setting the property notifies the CSV command,
        /// which is tied to it.
        /// </summary>
        protected override void LoadContent(FileStream stream)
        {
            ShapeTracingLine = ShapeTracingLineIo.Read(stream);
        }

        private System.Windows.Input.ICommand _removeSelfCommand;
        public System.Windows.Input.ICommand RemoveSelfCommand
        {
            get
            {
                return _removeSelfCommand ?? (_removeSelfCommand =
                    new DelegateCommand(
                        RemoveSelfExecute,
                        RemoveSelfCanExecute,
                        "RemoveSelfCommand"));
            }
        }

        /// <summary>
        /// Removal is disabled whenever Core.License.AppArmor.IsDemo() returns true.
        /// </summary>
        private static bool RemoveSelfCanExecute(object obj)
        {
            return !Core.License.AppArmor.IsDemo();
        }

        private void RemoveSelfExecute(object parameter)
        {
            RemoveSelf();
        }

        /// <summary>
        /// Removal is asked for by line header and analysis header, and the node does not detach
        /// itself from the tree here.
        /// </summary>
        public void RemoveSelf()
        {
            LinesService.RemoveShapeTracingLine(Header, Analysis3DHeader);
        }

        #region ExportDxfCommand

        private CommandBase _exportDxfCommand;

        public CommandBase ExportDxfCommand
        {
            get
            {
                return _exportDxfCommand ?? (_exportDxfCommand = new DelegateCommand(
                           ExportDxfExecute,
                           "ExportDxfCommand"));
            }
        }

        private void ExportDxfExecute(object parameter)
        {
            // The node header is suggested as the file name, for example "Line1" gives
            // "Line1.dxf". When ExportFile returns false, nothing is written.
            if (ExportDialog.ExportFile("DXF files|*.dxf", Header + ".dxf", out var filename))
            {
                ExportToDxf(filename);
            }
        }

        public void ExportToDxf(string filename)
        {
            // The success message is shown only after the writer returns, so an exception from the
            // writer skips it.
            LinesService.WriteDxfFile(new ILineObject[] { this }, filename);
            Dialogs.Show(Localizer.Get("ExportFileSuccess/ExportSuccess"), Localizer.Get("ExportFileSuccess/ExportSuccessHeader"));
        }
        #endregion // ExportDxfCommand

        #region ExportToCsVCommand

        private CommandBase _exportToCsVCommand;

        public CommandBase ExportToCsVCommand
        {
            get
            {
                return _exportToCsVCommand ??= new DelegateCommand(
                           ExportToCsVExecute, ExportToCsVCanExecute,
                           "ExportToCsVCommand")
                .ListenOn<ShapeTracingLineNodeViewModel, ShapeTracingLine>(this, vm => vm.ShapeTracingLine);
            }
        }

        /// <summary>
        /// CSV export needs a loaded line, because ExportToCsv iterates its coordinates directly.
        /// </summary>
        private bool ExportToCsVCanExecute(object parameter)
        {
            return ShapeTracingLine != null;
        }

        private void ExportToCsVExecute(object parameter)
        {
            if (ExportDialog.ExportFile("CSV files|*.csv", Header + ".csv", out var filename))
            {
                ExportToCsv(filename);
            }
        }

        /// <summary>
        /// Writes one header row, then one row per coordinate with X, Y and Z under Easting,
        /// Northing and Elevation. The settings supply the separator and the number format
        /// provider, and the distance unit system picks the style that formats values and names the
        /// unit.
        /// </summary>
        public void ExportToCsv(string filename)
        {
            (var sep, var provider) = AppSettings.Default.GetCsvExportSettings();

            // The writer takes a single separator character, so a separator of any other length,
            // including an empty one, throws with the separator text before any file is opened.
            if (sep.Length != 1)
                throw new InvalidOperationException(sep);

            using var writer = new CsvStreamWriter(filename);
            writer.FieldSeparator = sep[0];

            // With labels Easting, Northing and Elevation, unit symbol m and separator ';', the
            // header reads "# Easting[m] ; Northing[m] ; Elevation[m]".
            var style = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Length);

            // Write header line
            writer.WriteLine(
                $"# {Localizer.Get("Common/Easting")}[{style.Unit.Symbol()}] " +
                $"{writer.FieldSeparator} {Localizer.Get("Common/Northing")}[{style.Unit.Symbol()}] " +
                $"{writer.FieldSeparator} {Localizer.Get("Common/Elevation")}[{style.Unit.Symbol()}]");

            // Write data lines
            foreach (var p in ShapeTracingLine.Coordinates)
            {
                // A null formatting result becomes an empty field, so every row keeps exactly
                // three fields.
                var line = new[]
                {
                    style.Format(p.X, provider) ?? "",
                    style.Format(p.Y, provider) ?? "",
                    style.Format(p.Z, provider) ?? ""

                };
                writer.WriteCsvItem(line);
            }
        }

        #endregion // ExportToCsVCommand
        

        /// <summary>
        /// Forwards to the base wait, so code holding an ILineObject can wait until the file
        /// content is loaded.
        /// </summary>
        Task ILineObject.WaitForContentAsync() => base.WaitForContentAsync();
    }
}
