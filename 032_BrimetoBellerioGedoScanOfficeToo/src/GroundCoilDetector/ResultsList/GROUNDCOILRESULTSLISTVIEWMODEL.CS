using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using log4net;
using SharpGL;
using Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.Settings;
using Brimeto.Bellerio.GedoScanOfficeTool.UserControls;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.DataGrid;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ToolDialogs;
using Brimeto.Rw.Wpf.Core.Localization;
using System.Diagnostics;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Rw.IO.CsvFiles;
using System.IO;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ResultsList
{
  public class GroundCoilResultsListViewModel : ViewModelBase
  {
    private const int NumOfTableColumns = 4;
    private readonly NodeDependentCollection<GroundCoilDetectionResultContainer> _results;
    private readonly CollectionViewSource _resultsView;
    private readonly GroundCoilToolSettings _settings;
    private bool _cameraFollow;
    private CommandBase _removeResultCommand;
    private CommandBase _exportCommand;
    private GroundCoilDetectionResultContainer[] _selectedItems;
    private BSplineTrack _currentTrack;
    private IAnalysis3D _activeAnalysisNode;
    private MeasurementMode _measurementMode;
    private readonly PointCloud3DViewModel _pointCloud;
    private AsyncCommandBase _createGroundCoilReportCommand;
    private CommandBase _saveLineCommand;
    private static readonly ILog Logger = LogManager.GetLogger("GroundCoilTool");

    public DataGridColumnsSettings ColumnsSettings { get; } =
        new DataGridColumnsSettings(NumOfTableColumns, () => GroundCoilSettings.Default.ListViewConfig, cfg => GroundCoilSettings.Default.ListViewConfig = cfg);

    public GroundCoilResultsListViewModel(GroundCoilToolSettings settings, PointCloud3DViewModel vm)
    {
      _results = new NodeDependentCollection<GroundCoilDetectionResultContainer>();
      var s = new CollectionViewSource { Source = _results.Items };
      s.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
      _resultsView = s;
      _settings = settings;
      CameraFollow = false;
      _pointCloud = vm;
      AllPointsExported = true;
    }

    public bool AllPointsExported { get; set; }

    public IEnumerable<Point3D> GroundCoilShape { get; set; }

    public IAnalysis3D ActiveAnalysisNode
    { 
      get { return _activeAnalysisNode; }
      set
      {
        if (_activeAnalysisNode != value)
        {
          _activeAnalysisNode = value;
          _results.ActiveNode = value; 
        }
      }
    }

    public BSplineTrack CurrentTrack
    {
      get
      {
        return _currentTrack;
      }
      set
      {
        if (_currentTrack != null && _currentTrack.Equals(value))
        {
          return;
        }

        _currentTrack = value;

        if (value != null)
        {
          var trackName = GetTrackName();

          foreach (var r in Results)
          {
            r.UpdateTrack(CurrentTrack, trackName);
          }
        }
      }
    }

    public ListCollectionView ResultsView { get { return (ListCollectionView)_resultsView.View; } }

    public GroundCoilDetectionResultContainer[] SelectedItems
    {
      get { return _selectedItems; }
      set
      {
        _selectedItems = value;
        OnPropertyChanged("SelectedItems");
      }
    }

    public ObservableCollection<GroundCoilDetectionResultContainer> Results { get { return _results.Items; } }

    public Point3D CenterOfGroundCoil { get; set; }

    public int NumberOfResults { get { return _results.Items.Count; } }

    public bool CameraFollow
    {
      get { return _cameraFollow; }
      set
      {
        if (_cameraFollow == value)
        {
          return;
        }

        _cameraFollow = value;
        OnPropertyChanged("CameraFollow");
      }
    }

    public MeasurementMode MeasurementMode 
    {
      get { return _measurementMode; }
      set
      {
        if (_measurementMode != value)
        {
          _measurementMode = value;
          OnPropertyChanged(nameof(MeasurementMode));
          UpdateMeasurements();
        }
      }
    }

    public CommandBase AddPointsCommand { get; set; }

    public void UpdateMeasurements()
    {
      var track = CurrentTrack;
      foreach (var r in Results)
      {
        r.Measurement = new MeasurementViewModel(GetTrackName(), r.Measurement.TrackProjectionResult, true, track, MeasurementMode);
      }
    }

    #region Add Result
    public void AddResult(string id, Point3D detectionResultPoint)
    {
      var trackName = GetTrackName();
      var track = CurrentTrack;
      if (string.IsNullOrEmpty(trackName))
      {
        throw new ArgumentException("Trackname is not defined");
      }

      if (detectionResultPoint.IsUndefined)
      {
        throw new ArgumentNullException("detectionResultPoint");
      }

      var projection = CurrentTrack.Project(false,detectionResultPoint, false);

      var meas = new MeasurementViewModel(trackName, projection, true, track, MeasurementMode);

      var teilResult   = new GroundCoilDetectionResultContainer(id, detectionResultPoint, meas);
      teilResult.SetOffset(CurrentTrack, _settings.SelectedMeasurementReference);
      
      Results.Add(teilResult);
    }
    #endregion
    #region Draw
    public void DrawDetectionResults(OpenGL gl, Point3D cameraOffset)
    {
      void DrawMarker(Point3D pt, string str, Color col)
      {
        var marker = new OpenGl3DMarker(pt, str)
        {
          Color = new SharpGL.SceneGraph.GLColor { ColorNET = col },
        };

        marker.Draw(gl, cameraOffset);
      }

      if (GroundCoilShape == null) return;

      gl.Color((byte)(255), (byte)(0), (byte)(0), (byte)(127));
      gl.LineWidth(3.0f);
      gl.Begin(SharpGL.Enumerations.BeginMode.LineStrip);

      foreach (var point in GroundCoilShape)
      {
        gl.Vertex(point.X - cameraOffset.X, point.Y - cameraOffset.Y, point.Z - cameraOffset.Z);
      }

      gl.End();
      foreach (var teilResult in Results)
      {
        DrawMarker(teilResult.Result, teilResult.Name, System.Drawing.Color.Green);
        DrawMarker(teilResult.Result, null, System.Drawing.Color.Orange);
      }
    }
    #endregion
    #region Save
    public CommandBase SaveCommand
    {
      get
      {
        return _saveLineCommand ??= new DelegateCommand(SavePointsExecute, SavePointsCanExecute)
                                    .ListenOn(_settings, vm => vm.LineName)
                                    .ListenOn(_settings, vm => vm.HasErrors);
      }
    }

    private bool SavePointsCanExecute(object parameter)
    {
      return Results.Any() && !_settings.HasErrors;
    }

    private void SavePointsExecute(object parameter)
    {
      var statzList = ActiveAnalysisNode?.RegisteredPointList?.RegisteredPoints;
      if (statzList is null) return;
      if (Results is null) return;
      foreach (var teilResult in Results)
      {
        var newPointData = new RegisteredPoint(teilResult.Name, teilResult.Result, DateTime.Now);
        Logger.InfoFormat("Register new point {0}", newPointData);
        statzList.Add(newPointData);

      }

      AllPointsExported = true;
      SaveCommand.RaiseCanExecuteChanged();
      ActiveAnalysisNode.RegisteredPointList.WriteRegisteredPoints();
    }
    #endregion
    #region Remove
    public CommandBase RemoveResultCommand
    {
      get
      {
        return _removeResultCommand ??= new DelegateCommand(RemoveResultExecute, RemoveResultCanExecute)
                                          .ListenOn(this, vm => vm.SelectedItems);
      }
    }

    private bool RemoveResultCanExecute(object parameter)
    {
      return Results.Any();
    }

    private void RemoveResultExecute(object parameter)
    {
      Results.Clear();
      GroundCoilShape = null;
      RemoveResultCommand.RaiseCanExecuteChanged();
    }
    #endregion
    #region Export
    public CommandBase ExportCommand
    {
      get
      {
        return _exportCommand ??= new DelegateCommand(ExportExecute, ExportCanExecute)
                                    .ListenOn(Results, vm => vm.Count);
      }
    }

    private bool ExportCanExecute(object parameter)
    {
      return Results.Any();
    }

    private void ExportExecute(object parameter)
    {
      if (!ExportDialog.ExportFile("Comma Separated File|*.csv", out var filename))
      {
        return;
      }

      Logger.InfoFormat("Starting CSV export");

      using (var file = File.Create(filename))
      using(var exportfile = new GroundCoilCsvExport(file, _settings.SelectedMeasurementReference))
      {
        foreach (var r in Results)
        {
          exportfile.WriteCsvItem(r);
        }
        Logger.InfoFormat("Export finished");
        AllPointsExported = true;
      }
    }

    #endregion
    #region Report
    public AsyncCommandBase CreateGroundCoilReportCommand
    {
      get
      {
        return _createGroundCoilReportCommand ??= new DelegateAsyncCommand(CreateReportExecuteAsync, CreateReportCanExecute);
      }
    }

    private bool CreateReportCanExecute(object parameter)
    {
      return Results.Any() && PointCloudHasPoint;
    }

    private async Task CreateReportExecuteAsync(object parameter, CancellationToken token)
    {
      string filename;
      if (ExportDialog.ExportFile("Portable Document Format|*.pdf", "GroundCoilDetectionReport.pdf", out filename))
      {
        await ExportToPDFAsync(filename);
      }
    }

    public bool PointCloudHasPoint
    {
      get
      {
        return _pointCloud.PickingResult?.HasPoint ?? false;
      }
    }

    public void UpdatePickedPoint()
    {
      OnPropertyChanged("PointCloudHasPoint");
    }

    private async Task ExportToPDFAsync(string filename)
    {
      var creator = "GEDO Scan Office " + Utilities.GetPublishedVersion();
      var image = await Capture3DSetupAsync(PointCloud3DView.GetPrimaryInstance());

      var pdfReport = new GroundCoilReport.GroundCoilReport(creator, this, image, UnitsManager.DistanceUnitSystem);
      pdfReport.Save(filename);

      try
      {
        Process.Start(new ProcessStartInfo(filename) { UseShellExecute = true });
      }
      catch (Exception e)
      {
        Logger.Error("Failed to open PDF file", e);
      }
    }

    private async Task<Bitmap> Capture3DSetupAsync(PointCloud3DView sdeView)
    {
      await _pointCloud.WaitForOpenGlRenderingThreadsAsync(1000);
      return Brimeto.Rw.GedoScan2.Ui.Core.Utilities.UiCapture.GetBitmap(sdeView);
    }

    #endregion

    public void ResetPoints()
    {
      if (AllPointsExported)
      {
        return;
      }

      var allPointsExported = true;
     
      foreach (var point in Results)
      {
        allPointsExported &= ActiveAnalysisNode.RegisteredPointList.RegisteredPoints.FirstOrDefault(p => p.Point == point.Result) != null;
        if (!allPointsExported)
        {
          break;
        }
      }

      if (!allPointsExported)
      {
        var dialogViewModel = new ExportQuestionViewModel(ExportCommand, SaveCommand);
        var dialog = new ExportQuestion() { DataContext = dialogViewModel };
        dialog.ShowDialog();
      }
      AllPointsExported = true;
    }

    private string GetTrackName()
    {
      return ActiveAnalysisNode?.LinkedTracks?.FirstOrDefault(lt => lt.IsPrimaryTrack)?.Name;
    }

    internal void Clear()
    {
      AllPointsExported = true;
      _results.Clear();
      Results.Clear();
      RemoveResultCommand.RaiseCanExecuteChanged();
      ExportCommand.RaiseCanExecuteChanged();
      SaveCommand.RaiseCanExecuteChanged();
    }
  }
}
