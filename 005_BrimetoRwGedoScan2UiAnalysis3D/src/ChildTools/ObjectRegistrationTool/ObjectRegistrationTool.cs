/*
 * Lists the traced and overhead lines of the active 3D analysis, draws them in the point-cloud
 * view and turns the current selection into deletions, a clipboard table or exported files.
 * Activating the tool fills ShapeRepresentations from the analysis, and deactivating it empties
 * the list again. While the tool is visible, node changes in ActiveAnalysis keep the list in step.
 * Every command works on SelectedShapes and is available only while it holds at least one entry.
 * Each export asks for a target first and stops quietly if the user cancels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using SharpGL;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog.PlatFormControlReport;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.DataGrid;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.Wpf.Core;
using Clipboard = Brimeto.Rw.Wpf.Core.Clipboard;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool;

public class ObjectRegistrationTool : AvalonToolBase, IAnalysisAvalonTool, IOpenGlObject
{
    /// <summary>
    /// The content id passed to the base tool.
    /// </summary>
    private const string AvalonContentId = "ObjectRegistrationTool";
    private static readonly log4net.ILog Logger = LogManager.GetLogger("PlatformDetectorTool");
    private IAnalysis3D _activeAnalysis;
    private CommandBase _deleteCommand;
    private CommandBase _exportCommand;
    private CommandBase _copyCommand;
    
    /// <summary>
    /// Column layout of the line list, read from and written back to the
    /// ObjectRegistrationListViewConfig application setting.
    /// </summary>
    public DataGridColumnsSettings ColumnsSettings { get; } = new(9, () => AppSettings.Default.ObjectRegistrationListViewConfig, cfg => AppSettings.Default.ObjectRegistrationListViewConfig = cfg);
    
    public ObjectRegistrationTool(PointCloud3DViewModel pointCloud3DViewModel)
        :base(AvalonContentId)
    {
        // The view model is kept so that Draw and CenterOnSelectedShape can reach the point cloud
        // view.
        PointCloudViewModel = pointCloud3DViewModel;
        ShapeRepresentations = new ObservableCollection<ShapeRepresentation>();
        SelectedShapes = new ObservableCollectionEx<ShapeRepresentation>();
    }
    
    public IAnalysis3D ActiveAnalysis
    {
        get => _activeAnalysis;
        set
        {
            // Returning early on the same instance stops a second subscription to the same
            // NodesCollectionChanged event.
            if(_activeAnalysis == value)
                return;

            // The handler is detached from the previous analysis first, so node changes are only
            // ever handled for the current one.
            if (_activeAnalysis != null)
            {
                _activeAnalysis.NodesCollectionChanged -= OnAnalysisNodeCollectionChanged;
            }

            _activeAnalysis = value;

            if (value != null)
            {
                value.NodesCollectionChanged += OnAnalysisNodeCollectionChanged;
            }
        }
    }

    /// <summary>
    /// Keeps ShapeRepresentations in step with node additions and removals in the active analysis,
    /// but only while the tool is visible.
    /// </summary>
    private void OnAnalysisNodeCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Changes that arrive while the tool is hidden are dropped, and nothing replays them
        // later.
        if (!IsVisible)
            return;

        if (e.NewItems != null)
        {
            // New nodes are matched by name: a line whose Header equals the Name of an entry
            // already in the list is not added, so two lines with the same header appear only
            // once.
            foreach (ILineObject line in from line in e.NewItems.OfType<ILineObject>()
                     where ShapeRepresentations.All(p => p.Name != line.Header)
                     select line)
            {
                ShapeRepresentations.Add(new ShapeRepresentation(line, _activeAnalysis));
            }
        }
        if (e.OldItems != null)
        {
            // Removed lines are matched by Equals on the line object rather than by name, and a
            // line that was never listed is ignored.
            foreach (ILineObject line in e.OldItems.OfType<ILineObject>())
            {
                ShapeRepresentation f = ShapeRepresentations.FirstOrDefault(f => f.LineObject.Equals(line));
                if (f != null)
                {
                    ShapeRepresentations.Remove(f);
                }
            }
        }
    }

    #region Implementation of IAnalysisAvalonTool
    
    /// <summary>
    /// Fills the list with every shape-tracing line and then every overhead line of the analysis,
    /// in that order. Nothing is checked for duplicates here; the list is expected to be empty
    /// because deactivation clears it.
    /// </summary>
    public ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
    {
        foreach (IShapeTracingLine line in activeAnalysis.ShapeTracingLines)
        {
            ShapeRepresentations.Add(new ShapeRepresentation(line as ILineObject, activeAnalysis));
        }

        foreach (IOverheadLine line in activeAnalysis.OverheadLines)
        {
            ShapeRepresentations.Add(new ShapeRepresentation(line as ILineObject, activeAnalysis));
        }

        return ValueTask.CompletedTask;
    }

    public ValueTask OnToolDeactivatedAsync()
    {
        // Clearing on deactivation lets the next activation rebuild the list without piling up
        // entries.
        ShapeRepresentations.Clear();
        return ValueTask.CompletedTask;
    }
    #endregion

    #region Implementation of IOpenGlObject

    public PointCloud3DViewModel PointCloudViewModel { get; }
    public ObservableCollection<ShapeRepresentation> ShapeRepresentations { get; }
    public ObservableCollectionEx<ShapeRepresentation> SelectedShapes { get; }

    /// <summary>
    /// A null selection, or one without a start projection, does nothing; otherwise the view
    /// centres on the line's start point along the track.
    /// </summary>
    internal void CenterOnSelectedShape(ShapeRepresentation selected)
    {
        ITrackProjectionResult projection = selected?.StartProjection;
        if(projection == null)
            return;
        PointCloudViewModel.CenterOnLocalChainageWithTarget(projection);
    }

    /// <summary>
    /// Lines are drawn only while the tool is both visible and selected, and null entries in the
    /// list are skipped.
    /// </summary>
    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        if (!IsVisible || !IsSelected)
        {
            return;
        }

        foreach (ShapeRepresentation line in ShapeRepresentations)
        {
            line?.Draw(gl, cameraOffset);
        }
    }
    #endregion
    
    /// <summary>
    /// Created lazily on first access and tied to the Count of SelectedShapes, so the command's
    /// availability follows the selection.
    /// </summary>
    public CommandBase DeleteCommand => _deleteCommand ??= new DelegateCommand(DeleteExecute, DeleteCanExecute, "DeleteCommand")
        .ListenOn(SelectedShapes, vm => vm.Count);
    
    private bool DeleteCanExecute(object parameter) => SelectedShapes.Count > 0;

    /// <summary>
    /// Each selected line is deleted through its representation and then dropped from the displayed
    /// list.
    /// </summary>
    private void DeleteExecute(object parameter)
    {
        foreach (ShapeRepresentation item in SelectedShapes.ToArray())
        {
            // Logged before the delete so the name is recorded even if the delete throws.
            Logger.Info($"Deleting line {item.Name}");
            item.DeleteLine();
            ShapeRepresentations.Remove(item);
        }
    }

    public CommandBase ExportCommand => _exportCommand ??= new DelegateCommand(ExportExecute, ExportCanExecute, "ExportCommand")
        .ListenOn(SelectedShapes, vm => vm.Count);

    private bool ExportCanExecute(object parameter) => SelectedShapes.Count > 0;

    /// <summary>
    /// Shows the modal export dialog, then sends the selected lines to the export routine that
    /// matches the chosen mode.
    /// </summary>
    private void ExportExecute(object parameter)
    {
        LineExportDialogViewModel dialogVm = new LineExportDialogViewModel(_activeAnalysis.LinkedTracks);

        LineExportDialogView dialog = new LineExportDialogView
        {
            DataContext = dialogVm,
            Owner = Application.Current.MainWindow
        };
        // Closing or cancelling the dialog gives false or null, and both end the export.
        if (!dialog.ShowDialog().GetValueOrDefault())
            return;

        // The selection is copied to an array only after the dialog closes, so it is checked again
        // even though the command needs a non-empty selection to start.
        ShapeRepresentation[] usedLines = SelectedShapes.ToArray();
        Logger.Info($"Found {usedLines.Length} lines for export");
        if (usedLines.Length == 0)
        {
            Dialogs.Show(Localizer.Get("ObjectRegistrationTool/NoLinesForExportMessage"), Localizer.Get("ObjectRegistrationTool/NoLinesForExportHeader"),
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        switch (dialogVm.SelectedExportMode)
        {
            case LineExportMode.Polyline:
                ExportPolyLines(usedLines);
                break;
            case LineExportMode.CoordinateList:
                ExportCoordinates(usedLines);
                break;
            case LineExportMode.RegisteredPoints:
                // With no track, only plain coordinates are written. Otherwise a null track makes
                // ExportMeasurements look up each line's own reference track by name.
                if (dialogVm.UseNoTrack)
                {
                    ExportWithoutMeasurement(usedLines);
                }
                else
                {
                    ILinkedTrack selectedTrack = dialogVm.UseSelectedTrack ? dialogVm.SelectedTrack : null;
                    ExportMeasurements(usedLines, selectedTrack);
                }
                break;
            case LineExportMode.PlatformReport:
                // The platform report takes only the first selected line; any other selected lines
                // are ignored in this mode.
                PlatformControlExport.ExportAsPlatformReport(usedLines[0], dialogVm.ControlReport.SelectedNorm,
                    dialogVm.SelectedTrack, dialogVm.ControlReport.SelectedDesignTrack);
                break;
            default:
                throw new NotSupportedException(dialogVm.SelectedExportMode.ToString());
        }
    }

    public CommandBase CopyCommand => _copyCommand ??= new DelegateCommand(CopyExecute, CopyCanExecute, "CopyCommand")
        .ListenOn(SelectedShapes, vm => vm.Count);

    private bool CopyCanExecute(object parameter) => SelectedShapes.Count > 0;

    /// <summary>
    /// Builds a semicolon-separated table with one header row and one row per selected line, then
    /// places it on the clipboard as text.
    /// </summary>
    private void CopyExecute(object parameter)
    {
        StringBuilder sb = new StringBuilder();
        // The header row starts with '#' and names the nine columns in the same order as the data
        // rows below.
        sb.Append('#');
        sb.Append(Localizer.Get("ObjectRegistrationTool/LineName"));
        sb.Append(';');
        sb.Append(Localizer.Get("ObjectRegistrationTool/FeatureCode"));
        sb.Append(';');
        sb.Append(Localizer.Get("Common/Station"));
        sb.Append(';');
        sb.Append(Localizer.Get("ObjectRegistrationTool/LineLength"));
        sb.Append(';');
        sb.Append(Localizer.Get("ObjectRegistrationTool/MinDeviation"));
        sb.Append(';');
        sb.Append(Localizer.Get("ObjectRegistrationTool/MaxDeviation"));
        sb.Append(';');
        sb.Append(Localizer.Get("ObjectRegistrationTool/MinElevation"));
        sb.Append(';');
        sb.Append(Localizer.Get("ObjectRegistrationTool/MaxElevation"));
        sb.Append(';');
        sb.AppendLine(Localizer.Get("ObjectRegistrationTool/Vertices"));

        // Lengths, offsets and elevations all use the ASCII export style of the current distance
        // unit system, and the station uses the current culture's number format.
        Brimeto.Rw.Core.Units.UnitDisplayStyle style = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, Brimeto.Rw.Core.Units.UnitType.Length);
        NumberFormatInfo numberFormat = CultureInfo.CurrentCulture.NumberFormat;

        foreach (ShapeRepresentation line in SelectedShapes)
        {
            sb.Append(line.Name);
            sb.Append(';');
            sb.Append(line.FeatureCode);
            sb.Append(';');
            // The station is formatted with the default GlobalStationFormat, not the format set in
            // WpfCoreSettings.
            sb.Append(line.StartChainage.Format(default(GlobalStationFormat), style, numberFormat));
            sb.Append(';');
            sb.Append(style.Format(line.Length));
            sb.Append(';');
            sb.Append(style.Format(line.MinOffset));
            sb.Append(';');
            sb.Append(style.Format(line.MaxOffset));
            sb.Append(';');
            sb.Append(style.Format(line.MinElevation));
            sb.Append(';');
            sb.Append(style.Format(line.MaxElevation));
            sb.Append(';');
            // The vertex count is written with ToString using the current culture.
            sb.AppendLine(line.NVertices.ToString());
        }

        // Only the final line break is removed. For example, "...;12\r\n" becomes "...;12\r" after
        // the first trim and "...;12" after the second, so the pasted table has no trailing empty
        // row.
        string output = sb.ToString().TrimEnd('\n').TrimEnd('\r');
        Clipboard.Clear();
        Clipboard.SetText(output);
    }
    
    /// <summary>
    /// Writes all the given lines together into one DXF file chosen by the user.
    /// </summary>
    private static void ExportPolyLines(IEnumerable<ShapeRepresentation> usedLines)
    {
        string path;
        if(!ExportDialog.ExportFile("DXF files|*.dxf", out path))
            return;

        Logger.Info("Exporting lines to Dxf");
        LinesService.WriteDxfFile(usedLines.Select(s => s.LineObject).ToArray(), path);
        Dialogs.Show(Localizer.Get("ExportFileSuccess/ExportSuccess"), Localizer.Get("ExportFileSuccess/ExportSuccessHeader"));
    }

    /// <summary>
    /// Writes one CSV per line into the chosen folder, named after the line's Name.
    /// </summary>
    private static void ExportCoordinates(IEnumerable<ShapeRepresentation> usedLines)
    {
        string selectedFolder = ExportDialog.GetDefaultExportFolder();
        if(!Dialogs.OpenFolder(ref selectedFolder))
            return;

        Logger.Info("Exporting lines to Coordinate file");
        foreach (ShapeRepresentation line in usedLines)
        {
            string path = Path.Combine(selectedFolder, line.Name + ".csv");
            line.LineObject.ExportToCsv(path);
        }
        Dialogs.Show(Localizer.Get("ExportFileSuccess/ExportSuccess"), Localizer.Get("ExportFileSuccess/ExportSuccessHeader"));
    }

    /// <summary>
    /// Writes one registered-points CSV per line, with each vertex projected onto a track.
    /// Afterwards a modal summary shows, for each line, how many vertices it had and how many could
    /// not be written.
    /// </summary>
    private void ExportMeasurements(IEnumerable<ShapeRepresentation> usedLines, ILinkedTrack newReference)
    {
        string selectedFolder = ExportDialog.GetDefaultExportFolder();
        if(!Dialogs.OpenFolder(ref selectedFolder))
            return;

        Logger.Info("Exporting lines as registered points");
        // Distance and angle styles both come from the current distance unit system. Line ending,
        // number format and station format come from the CSV export settings.
        Brimeto.Rw.Core.Units.DistanceUnitSystem distanceUnits = UnitsManager.DistanceUnitSystem;

        Brimeto.Rw.Core.Units.UnitDisplayStyle distanceStyle = UnitsManager.GetAsciiExportStyle(distanceUnits, Brimeto.Rw.Core.Units.UnitType.Length);
        Brimeto.Rw.Core.Units.UnitDisplayStyle angleStyle = UnitsManager.GetAsciiExportStyle(distanceUnits, Brimeto.Rw.Core.Units.UnitType.Angle);

        (string lineEnding, NumberFormatInfo numberFormatInfo) = AppSettings.Default.GetCsvExportSettings();
        GlobalStationFormat format = WpfCoreSettings.Default.GlobalStationFormat;

        ExportSummaryViewModel exportSummary = new ExportSummaryViewModel();
        
        foreach (ShapeRepresentation line in usedLines)
        {
            // An explicit reference track overrides the lookup. Otherwise the track is found by
            // the line's ReferenceTrackName among the analysis's linked tracks, and the first name
            // match is used.
            ILinkedTrack track = newReference ?? ActiveAnalysis.LinkedTracks.FirstOrDefault(t => t.Name == line.LineObject.Line.ReferenceTrackName);
            if (track is null)
            {
                // If no track is found, the line gets no file, and all of its vertices are
                // reported as unable with the status TrackNotFound.
                int countAll = line.GetVertices().Length;
                exportSummary.Add(countAll, countAll, LineExportStatus.TrackNotFound, line.Name);
                continue;
            }

            // The writer is declared with using inside the loop body, so each line's file is
            // closed before the next line is processed.
            int countUnable = 0;
            using RegisteredPointsWriterTrackAndMeasurement _writer = new RegisteredPointsWriterTrackAndMeasurement(Path.Combine(selectedFolder, line.Name + ".csv"), distanceStyle, angleStyle, lineEnding, numberFormatInfo, format);
            
            Point3D[] points = line.GetVertices();
            for (int i = 0; i < points.Length; i++)
            {
                Point3D point = points[i];
                // A null measurement means the vertex could not be projected onto the track. It is
                // counted and left out of the file.
                RegisteredMeasurement measurement = CreateRegMeasurement(track, point, line.MeasurementMode, out ITrackProjectionResult trackProjection);
                if (measurement == null)
                {
                    countUnable++;
                    continue;
                }

                // The row id is the vertex index, so skipped vertices leave gaps. For example,
                // with 5 vertices where vertex 2 fails, the rows are 0, 1, 3 and 4, and the
                // summary receives (5, 1).
                _writer.Write((i).ToString(), string.Empty, point,
                    measurement.TrackName, measurement.GlobalStation, measurement.SignedCant, measurement.Gauge,
                    measurement.ReferenceType.ToString(), measurement.CenterlineOffsetPerpendicular,
                    measurement.CenterlineOffsetVerticalUp, measurement.NearOffsetPerpendicular,
                    measurement.NearOffsetVerticalUp, measurement.HeightOffsetToGradient, measurement.HeightRefRail,
                    trackProjection);
            }
            // Lines that reached the writer are reported with the status Unknown, whatever their
            // unable count is.
            exportSummary.Add(points.Length, countUnable, LineExportStatus.Unknown, line.Name);
        }

        ExportSummaryView summaryWin = new ExportSummaryView
        {
            DataContext = exportSummary
        };
        summaryWin.ShowDialog();
    }

    /// <summary>
    /// Returns null when the point cannot be projected onto the track. Otherwise it builds a
    /// measurement whose reference point is chosen from the line's measurement mode. The projection
    /// is always returned through trackInfo for the writer.
    /// </summary>
    static RegisteredMeasurement CreateRegMeasurement(ILinkedTrack track, Point3D point, MeasurementMode mode, out ITrackProjectionResult trackInfo)
    {
        if (!track.Track.TryProject(true, point, true, out trackInfo))
            return null;

        MeasurementReferencePoint referencePoint = ExtendedMeasurementViewModel.GetReferencePoint(mode);
        return new RegisteredMeasurement(track.Name, referencePoint, trackInfo, true);
    }

    /// <summary>
    /// Writes every vertex of each line as a plain registered point with no track projection, one
    /// CSV per line in the chosen folder.
    /// </summary>
    private static void ExportWithoutMeasurement(IEnumerable<ShapeRepresentation> usedLines)
    {
        string selectedFolder = ExportDialog.GetDefaultExportFolder();
        if(!Dialogs.OpenFolder(ref selectedFolder))
            return;
        
        Brimeto.Rw.Core.Units.UnitDisplayStyle distanceStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, Brimeto.Rw.Core.Units.UnitType.Length);
        (string lineEnding, NumberFormatInfo numberFormatInfo) = AppSettings.Default.GetCsvExportSettings();
        GlobalStationFormat format = WpfCoreSettings.Default.GlobalStationFormat;
        ExportSummaryViewModel exportSummary = new ExportSummaryViewModel();

        foreach (ShapeRepresentation line in usedLines)
        {
            using RegisteredPointsWriterSimple _writer = new RegisteredPointsWriterSimple(Path.Combine(selectedFolder, line.Name + ".csv"), distanceStyle, lineEnding, numberFormatInfo, format);
            
            // Nothing can fail per vertex here, so each line is reported with an unable count of
            // zero and the status Unknown.
            Point3D[] points = line.GetVertices();
            for (int i = 0; i < points.Length; i++)
            {
                Point3D point = points[i];
                _writer.Write((i).ToString(), string.Empty, point);
            }
            exportSummary.Add(points.Length, 0, LineExportStatus.Unknown, line.Name);
        }

        // The summary is shown modally after all files have been written, in the same way as the
        // track-referenced export.
        ExportSummaryView summaryWin = new ExportSummaryView
        {
            DataContext = exportSummary
        };
        summaryWin.ShowDialog();
    }
}
