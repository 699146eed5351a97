/*
 * Tree node that loads an overhead line file, opens it in the overhead line tool for viewing or
 * editing, removes it from its analysis, and exports its points to DXF or CSV. The loader base
 * class calls LoadContent with the file stream, and that is what sets OverheadLine. CSV export and
 * the Line accessor read that value, so they have no content until loading has finished. The
 * parent analysis supplies the header used for removal and the fallback reference track name.
 * Selecting this node also selects its parent analysis node.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.IO.Track.Lines;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.OverheadLines
{
    public class OverheadLineNodeViewModel : ObservableFileLoaderTreeViewItemViewModel, IOverheadLine, ILineObject
    {
        #region private fields
        private CommandBase _showOverheadLineCommand;
        private CommandBase _editCommand;
        private ICommand _removeSelfCommand;
        private OverheadLine _overheadLine;
        private CommandBase _exportDxfCommand;
        private CommandBase _exportCsvCommand;
        #endregion private fields

        /// <summary>
        /// The node subscribes to its own PropertyChanged so that selection changes can be passed
        /// up to the parent. The parent is fixed here and never replaced.
        /// </summary>
        internal OverheadLineNodeViewModel(string fileName, string fullPath, IAnalysis3D parent) : base(fileName, fullPath)
        {
            CanBeSelected = true;

            Parent = parent;
            PropertyChanged += OnPropertyChanged;
        }

        public string Analysis3DHeader => Parent.Header;

        public IAnalysis3D Parent { get; }

        /// <summary>
        /// Prefers the reference track named in the loaded line. Before loading, or when that name
        /// is null, it falls back to the analysis's current primary track name, and it is null when
        /// neither exists.
        /// </summary>
        public string TrackHeader => OverheadLine?.ReferenceTrackName ?? Parent.PrimaryTrack?.Name;

        public OverheadLine OverheadLine
        {
            get => _overheadLine;
            set
            {
                // The comparison is by reference, so assigning the same instance raises no
                // notification.
                if (_overheadLine != value)
                {
                    _overheadLine = value;

                    OnPropertyChanged(nameof(OverheadLine));
                }
            }
        }

        #region ILineObject

        /// <summary>
        /// Null until LoadContent has assigned OverheadLine.
        /// </summary>
        public Rw.Core.Track.Lines.ILine Line => OverheadLine;

        /// <summary>
        /// The explicit implementation forwards to the base loader's wait, so callers can await
        /// loading before they read Line.
        /// </summary>
        Task ILineObject.WaitForContentAsync() => WaitForContentAsync();
        #endregion ILineObject

        #region change selection

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(IsSelected))
            {
                return;
            }

            // Only the change to selected is passed on; deselecting this line leaves the analysis
            // selection as it is. Parents that are not Analysis3DNodeViewModel are ignored.
            if (Parent is Analysis3DNodeViewModel analysis && IsSelected)
            {
                analysis.IsSelected = true;
            }
        }

        #endregion change selection

        #region ShowOverheadLineTool

        public CommandBase ShowOverheadLineCommand
            => _showOverheadLineCommand
               ?? (_showOverheadLineCommand = new DelegateCommand(ShowOverheadLineExecute, nameof(ShowOverheadLineCommand)));

        private void ShowOverheadLineExecute(object parameter)
        {
            // The request's flag is the only difference from EditExecute: false here opens the
            // tool for viewing, and true there opens it for editing.
            Mediator.ShowOverheadLineTool(new ShowOverheadLineRequest(this, false));
        }

        #endregion ShowOverheadLineTool

        #region EditOverheadLineTool

        public CommandBase EditCommand
            => _editCommand
               ?? (_editCommand = new DelegateCommand(EditExecute, nameof(EditCommand)));

        private void EditExecute(object parameter)
        {
            Mediator.ShowOverheadLineTool(new ShowOverheadLineRequest(this, true));
        }

        #endregion EditOverheadLineTool

        #region RemoveSelfCommand

        public ICommand RemoveSelfCommand
            => _removeSelfCommand
               ?? (_removeSelfCommand = new DelegateCommand(RemoveSelfExecute, RemoveSelfCanExecute, nameof(RemoveSelfCommand)));

        /// <summary>
        /// Static check with no per-node state: removal is disabled for every node in demo mode.
        /// </summary>
        private static bool RemoveSelfCanExecute(object obj) => !AppArmor.IsDemo();

        private void RemoveSelfExecute(object parameter)
        {
            RemoveSelf();
        }

        public void RemoveSelf()
        {
            // Removal is keyed by names, the line's header within the analysis header, not by this
            // object.
            LinesService.RemoveOverheadLine(Header, Analysis3DHeader);
        }

        #endregion RemoveSelfCommand

        #region implement ILineObject

        public string FeatureCode => Localizer.Get("OverheadLineTool/OverheadLine");

        public CommandBase ExportDxfCommand
            => _exportDxfCommand
               ?? (_exportDxfCommand = new DelegateCommand(ExportDxfExecute, nameof(ExportDxfCommand)));

        private void ExportDxfExecute(object parameter)
        {
            // Nothing is written unless the dialog returns true with a chosen path.
            if (ExportDialog.ExportFile("DXF files|*.dxf", $"{Header}.dxf", out var selectedFile))
                ExportToDxf(selectedFile);
        }

        public CommandBase ExportCsvCommand
            => _exportCsvCommand
               ?? (_exportCsvCommand = new DelegateCommand(ExportCsvExecute, nameof(ExportCsvCommand)));

        private void ExportCsvExecute(object parameter)
        {
            if (ExportDialog.ExportFile("comma separated values|*.csv", $"{Header}.csv", out var selectedFile))
            {
                // ExportToCsv shows no message itself, so the success dialog is shown here.
                // ExportToDxf shows its own dialog, so the DXF path above does not.
                ExportToCsv(selectedFile);
                Dialogs.Show(
                    Localizer.Get("ExportFileSuccess/ExportSuccess"),
                    Localizer.Get("ExportFileSuccess/ExportSuccessHeader"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        public void ExportToDxf(string filename)
        {
            // The writer takes a collection of line objects; this node passes itself as the only
            // element.
            LinesService.WriteDxfFile(new ILineObject[] { this }, filename);

            Dialogs.Show(
                Localizer.Get("ExportFileSuccess/ExportSuccess"),
                Localizer.Get("ExportFileSuccess/ExportSuccessHeader"),
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        public void ExportToCsv(string filename)
        {
            // The separator arrives as a string but the writer needs a single char.
            var (sep, format) = AppSettings.Default.GetCsvExportSettings();

            if (sep.Length != 1)
            {
                // An empty or multi-character separator such as ";;" throws, with the separator as
                // the message, before the file is created.
                throw new InvalidOperationException(sep);
            }

            // The using declaration disposes the writer when the method ends, including when
            // formatting throws.
            using var csvWriter = new CsvStreamWriter(filename) {FieldSeparator = sep[0]};

            // One unit style serves all three coordinate columns, and its symbol is placed in
            // brackets after each localized column name in the header.
            var unit = UnitsManager.GetAsciiExportStyle(
                UnitsManager.DistanceUnitSystem,
                UnitType.Length);

            csvWriter.WriteLine(
                $"#{Localizer.Get("Common/Easting")}[{unit.Unit.Symbol()}]{csvWriter.FieldSeparator}" +
                $"{Localizer.Get("Common/Northing")}[{unit.Unit.Symbol()}]{csvWriter.FieldSeparator}" +
                $"{Localizer.Get("Common/Elevation")}[{unit.Unit.Symbol()}]");

            // Requires loaded content. Control points come first with three columns each, followed
            // by the line's points with a fourth type column. Both go into one file with no
            // divider, so the two sections can be told apart only by column count.
            foreach (var controlPoint in OverheadLine.Line.ControlPoints)
            {
                var output = new[]
                {
                    unit.Format(controlPoint.X, format) ?? "",
                    unit.Format(controlPoint.Y, format) ?? "",
                    unit.Format(controlPoint.Z, format) ?? ""
                };

                csvWriter.WriteCsvItem(output);
            }

            foreach (var point in OverheadLine.Points)
            {
                var output = new[] {
                    unit.Format(point.Coordinate.X, format) ?? "",
                    unit.Format(point.Coordinate.Y, format) ?? "",
                    unit.Format(point.Coordinate.Z, format) ?? "",
                    $"{(int) point.Type}"
                };

                csvWriter.WriteCsvItem(output);
            }
        }
        #endregion implement ILineObject

        protected override void LoadContent(FileStream stream)
        {
            using var fileReader = new OverheadLineFileReader(stream);
            OverheadLine = fileReader.ReadOverheadLine();

            // A file with no reference track name is bound to the analysis's primary track at load
            // time. That name then stays on the line, so TrackHeader no longer follows later
            // primary track changes, unless no primary track existed and the name stayed null.
            if (string.IsNullOrEmpty(OverheadLine.ReferenceTrackName))
            {
                OverheadLine.ReferenceTrackName = Parent.PrimaryTrack?.Name;
            }
        }
    }
}
