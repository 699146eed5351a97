/*
 * Keeps a filterable list of overhead line points projected onto a track, sorted by station, and
 * kept in step with the model line's own point collection. Every edit is saved through the lines
 * service. Assigning a track rebuilds the list on a background thread from the line's poles,
 * interval points and custom points, and adds a computed low point between each pair of
 * neighbouring poles. The finished list is then swapped in on the UI thread. Four type flags
 * attach or detach filter handlers on the collection view source, and the same filtered view
 * drives CSV export. Additions, deletions and imports change both the displayed list and the model
 * line, then save the line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.CsvFiles;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis
{
  public class OverheadLinePointList : ViewModelBase
  {
    /// <summary>
    /// The owning analysis view model, which supplies the overhead line, the 3D point cloud view
    /// and the analysis node used when saving.
    /// </summary>
    private readonly OverheadLineAnalysisViewModel _parent;

    /// <summary>
    /// Resolved through the parent on every access, so it follows whichever line the parent
    /// currently holds and is null when the parent has none.
    /// </summary>
    private OverheadLine OverheadLine => _parent.OverheadLine?.OverheadLine;

    /// <summary>
    /// Its Items collection is the source wrapped by the view source; the TrackPoints property
    /// reads and replaces it.
    /// </summary>
    private readonly NodeDependentCollection<OverheadLineTrackPoint> _trackPoints = new NodeDependentCollection<OverheadLineTrackPoint>();

    /// <summary>
    /// Each of the four flags is true when its point type is shown; false means the matching filter
    /// handler is attached to the view source.
    /// </summary>
    private bool _interval;
    private bool _customPoint;
    private bool _lowPoints;
    private bool _poles;
    private BSplineTrack _track;
    private OverheadLineTrackPoint[] _selectedTrackPoints;
    private bool _isBusy;
    /// <summary>
    /// A new instance is created on every TrackPoints assignment, and the flag setters attach and
    /// detach handlers on whichever instance is current.
    /// </summary>
    private CollectionViewSource _trackPointsViewSource;
    private CommandBase _importCommand;
    private CommandBase _deletePointsCommandCommand;
    private CommandBase _exportCommand;

    public OverheadLinePointList(
      OverheadLineAnalysisViewModel parent)
    {
      // This must run before the flag assignments below, because their setters use the view source
      // it creates. All flags are still false here, so all four filters get attached, and each
      // following assignment to true detaches its own filter again.
      TrackPoints = new ObservableCollection<OverheadLineTrackPoint>();

      _parent = parent ?? throw new ArgumentNullException(nameof(parent));
      Interval = true;
      CustomPoint = true;
      Poles = true;
      LowPoints = true;
    }

    public bool IsBusy
    {
      get => _isBusy;
      set
      {
        if (_isBusy == value)
        {
          return;
        }
        _isBusy = value;
        OnPropertyChanged(nameof(IsBusy));
      }
    }

    public BSplineTrack Track
    {
      get => _track;
      set
      {
        if (_track == value)
        {
          return;
        }
        _track = value;
        // The list is generated on the thread pool so that projecting many points does not block
        // the UI. With no line, or with a null track, the list stays as it is.
        if (value != null && OverheadLine != null)
        {
          Task.Run(SetTrackPoints);
        }
      }
    }

    /// <summary>
    /// Bindings get filtering and sorting from this view. Because TrackPoints creates a new view on
    /// each assignment, the property change is raised there.
    /// </summary>
    public ListCollectionView TrackPointView => (ListCollectionView)_trackPointsViewSource.View;

    public ObservableCollection<OverheadLineTrackPoint> TrackPoints
    {
      get => _trackPoints.Items;
      set
      {
        _trackPoints.Items = value;
        // The handlers that the outgoing source holds, worked out from the current flags, are
        // detached before the source is replaced.
        if (_trackPointsViewSource != null)
        {
          if (!Poles)
          {
            _trackPointsViewSource.Filter -= ShowPoleFilter;
          }
          if (!Interval)
          {
            _trackPointsViewSource.Filter -= ShowIntervalFilter;
          }
          if (!CustomPoint)
          {
            _trackPointsViewSource.Filter -= ShowCustomPointFilter;
          }
          if(!LowPoints)
          {
            _trackPointsViewSource.Filter -= ShowLowPointFilter;
          }
        }
        // A fresh source is built instead of retargeting the old one, so the current flags are
        // reapplied by attaching one handler for each hidden type.
        _trackPointsViewSource = new CollectionViewSource { Source = _trackPoints.Items };
        if (!Poles)
        {
          _trackPointsViewSource.Filter += ShowPoleFilter;
        }
        if (!Interval)
        {
          _trackPointsViewSource.Filter += ShowIntervalFilter;
        }
        if(!CustomPoint)
        {
          _trackPointsViewSource.Filter += ShowCustomPointFilter;
        }
        if (!LowPoints)
        {
          _trackPointsViewSource.Filter += ShowLowPointFilter;
        }
        // Ascending internal station orders the points along the track, whatever order they were
        // generated in: poles by northing first, then interval and custom points.
        _trackPointsViewSource.SortDescriptions.Add(new SortDescription(nameof(OverheadLineTrackPoint.InternalStation), ListSortDirection.Ascending));
        // Export is only enabled while the filtered view has items, so any change to the list or
        // the filters has to re-evaluate it.
        ExportCommand.RaiseCanExecuteChanged();
        OnPropertyChanged(nameof(TrackPointView));
      }
    }

    public OverheadLineTrackPoint[] SelectedTrackPoints
    {
      get => _selectedTrackPoints;
      set
      {
        if (_selectedTrackPoints == value)
        {
          return;
        }
        _selectedTrackPoints = value;
        OnPropertyChanged(nameof(SelectedTrackPoints));
        // Selecting rows moves the 3D view to the first selected point; clearing the selection
        // leaves the view where it is.
        CenterCameraOnPoint(value?.FirstOrDefault());
      }
    }

    private void CenterCameraOnPoint(OverheadLineTrackPoint p)
    {
      if (p is null)
      {
        return;
      }
      var pointCloud3DViewModel = _parent.PointCloud3DViewModel;
      // When the view follows a track, the point is projected onto that track's local projection,
      // extrapolating past its ends. The camera then centres on the resulting local station
      // instead of the raw coordinate.
      if (pointCloud3DViewModel.TrackToFollow is { } trackToFollow)
      {
        var projection = trackToFollow.LocalTrackProjection.ProjectAndExtrapolate(p.Coordinate, true);
        pointCloud3DViewModel.CenterOnLocalChainage(projection.LocalStation);
        return;
      }
      pointCloud3DViewModel.CenterOnCustomPoint(p.Coordinate);
    }

    public bool Interval
    {
      get => _interval;
      set
      {
        if (_interval == value)
        {
          return;
        }
        _interval = value;
        // Several handlers on one view source work together, and each can only clear Accepted, so
        // an item is shown only when no attached handler rejects it.
        if (!value)
        {
          _trackPointsViewSource.Filter += ShowIntervalFilter;
        }
        else
        {
          _trackPointsViewSource.Filter -= ShowIntervalFilter;
        }

        OnPropertyChanged(nameof(Interval));
        // Hiding or showing a type can empty or refill the view, and that decides whether export
        // is possible.
        ExportCommand.RaiseCanExecuteChanged();
      }
    }

    public bool CustomPoint
    {
      get => _customPoint;
      set
      {
        if (_customPoint == value)
        {
          return;
        }
        _customPoint = value;
        if (!value)
        {
          _trackPointsViewSource.Filter += ShowCustomPointFilter;
        }
        else
        {
          _trackPointsViewSource.Filter -= ShowCustomPointFilter;
        }

        OnPropertyChanged(nameof(CustomPoint));
        ExportCommand.RaiseCanExecuteChanged();
      }
    }

    public bool LowPoints
    {
      get => _lowPoints;
      set
      {
        if (_lowPoints == value)
        {
          return;
        }
        _lowPoints = value;
        if (!value)
        {
          _trackPointsViewSource.Filter += ShowLowPointFilter;
        }
        else
        {
          _trackPointsViewSource.Filter -= ShowLowPointFilter;
        }

        OnPropertyChanged(nameof(LowPoints));
        ExportCommand.RaiseCanExecuteChanged();
      }
    }

    public bool Poles
    {
      get => _poles;
      set
      {
        if (_poles == value)
        {
          return;
        }
        _poles = value;
        if (!value)
        {
          _trackPointsViewSource.Filter += ShowPoleFilter;
        }
        else
        {
          _trackPointsViewSource.Filter -= ShowPoleFilter;
        }
        OnPropertyChanged(nameof(Poles));
        ExportCommand.RaiseCanExecuteChanged();
      }
    }

    public void AddPoints(IEnumerable<OverheadLineTrackPoint> points)
    {
      if (points is null)
      {
        return;
      }

      foreach (var point in points)
      {
        // A point whose number is already listed stops the whole batch. Points added before it
        // stay in both collections, an error is shown and the partial result is saved. For
        // example, adding A and B when B already exists keeps A and drops B.
        if (_trackPoints.Items.FirstOrDefault(p => p.PointNumber == point.PointNumber) != null)
        {
          Dialogs.Show(Localizer.Get("OverheadLineTool/PointNumberTaken"), Localizer.Get("OverheadLineTool/PointNumberTakenHeader"), MessageBoxImage.Error);
          Save(_parent.AnalysisNode, OverheadLine.LineNumber);
          return;
        }
        _trackPoints.Items.Add(point);
        // Both the displayed list and the model line receive the entry, so the saved line matches
        // what is shown.
        OverheadLine.Points.Add(point.Point);
      }
      ExportCommand.RaiseCanExecuteChanged();
      Save(_parent.AnalysisNode, OverheadLine.LineNumber);
    }

    public void Save(IAnalysis3D analysis, string lineNumber)
    {
      // Without an analysis or a line number there is nowhere to write, so the call does nothing.
      if (analysis == null || string.IsNullOrEmpty(lineNumber))
      {
        return;
      }
      LinesService.WriteOverheadLine(OverheadLine, analysis.Header, lineNumber);
    }

    public void SetTrackPoints()
    {
      // When called from the Track setter this runs off the UI thread, and only the TrackPoints
      // assignment is passed to the dispatcher, because that assignment rebuilds the view source.
      // Invoke blocks until it finishes, so IsBusy is cleared only after the new list is in place.
      IsBusy = true;
      var points = GenerateTrackPoints(OverheadLine, Track).ToList();
      Application.Current.Dispatcher?.Invoke(() => TrackPoints = new ObservableCollection<OverheadLineTrackPoint>(points));
      IsBusy = false;
    }

    private static void ShowCustomPointFilter(object sender, FilterEventArgs e)
    {
      if (e.Item is OverheadLineTrackPoint p)
      {
        // Accepted arrives true for each item and may already be false from another handler; the
        // and-assignment keeps an earlier rejection.
        e.Accepted &= p.Type is not OverheadLinePointType.Custom;
      }
      else
      {
        // Items that are not track points are never shown.
        e.Accepted = false;
      }
    }

    private static void ShowPoleFilter(object sender, FilterEventArgs e)
    {
      if (e.Item is OverheadLineTrackPoint p)
      {
        e.Accepted &= p.Type != OverheadLinePointType.Pole;
      }
      else
      {
        e.Accepted = false;
      }
    }

    private static void ShowIntervalFilter(object sender, FilterEventArgs e)
    {
      if (e.Item is OverheadLineTrackPoint p)
      {
        e.Accepted &= p.Type is not OverheadLinePointType.Interval;
      }
      else
      {
        e.Accepted = false;
      }
    }

    private static void ShowLowPointFilter(object sender, FilterEventArgs e)
    {
      if (e.Item is OverheadLineTrackPoint p)
      {
        e.Accepted &= p.Type is not OverheadLinePointType.LowPoint;
      }
      else
      {
        e.Accepted = false;
      }
    }

    private void ExportToFile(string outPutFile)
    {
      (var csvExportFieldDelimiter, var cultureInfo) = Core.AppSettings.Default.GetCsvExportSettings();

      // The CSV writer takes a single char as its separator, so a longer configured delimiter is
      // rejected with an exception that carries it.
      if (csvExportFieldDelimiter.Length != 1)
      {
        throw new InvalidOperationException(csvExportFieldDelimiter);
      }

      // FileMode.Create overwrites an existing file of that name.
      using var writer = new CsvStreamWriter(new FileStream(outPutFile, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);
      writer.FieldSeparator = csvExportFieldDelimiter[0];
      var metricMeasurementStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Length);
      var metricAngleMeasurementStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Angle);
      var globalStationFormat = WpfCoreSettings.Default.GlobalStationFormat;
      // The header row starts with '#' and has thirteen columns, in the same order as the values
      // written for each point below.
      writer.WriteLine($"#{Localizer.Get("RegisteredPoints/PointNumber")}{writer.FieldSeparator}{Localizer.Get($"Common/Station")}[{metricMeasurementStyle.Unit.Symbol()}]{writer.FieldSeparator}{Localizer.Get("Common/ChainageFormat")}{writer.FieldSeparator}{Localizer.Get($"Common/FormattedChainage")}[{metricMeasurementStyle.Unit.Symbol()}]{writer.FieldSeparator}{Localizer.Get($"OverheadLineTool/OffsetQE")}[{metricMeasurementStyle.Unit.Symbol()}]{writer.FieldSeparator}" +
                          $"{Localizer.Get($"OverheadLineTool/OffsetHE")}[{metricMeasurementStyle.Unit.Symbol()}]{writer.FieldSeparator}{Localizer.Get($"OverheadLineTool/HeightLowerRail")}[{metricMeasurementStyle.Unit.Symbol()}]{writer.FieldSeparator}{Localizer.Get($"OverheadLineTool/Cant")}[{metricAngleMeasurementStyle.Unit.Symbol()}]{writer.FieldSeparator}" +
                          $"{Localizer.Get($"OverheadLineTool/PointType")}{writer.FieldSeparator}{Localizer.Get($"Common/Easting")}[{metricMeasurementStyle.Unit.Symbol()}]{writer.FieldSeparator}" +
                          $"{Localizer.Get("Common/Northing")}[{metricMeasurementStyle.Unit.Symbol()}]{writer.FieldSeparator}" +
                          $"{Localizer.Get("Common/Elevation")}[{metricMeasurementStyle.Unit.Symbol()}]{writer.FieldSeparator}" +
                          $"{Localizer.Get($"OverheadLineTool/PointTypeNumeric")}");
      // Only the points the current filters let through are exported, in the view's station order.
      foreach (OverheadLineTrackPoint olPoint in _trackPointsViewSource.View)
      {
        var trackInfo = Track.EvaluateAtInternalStation(olPoint.InternalStation);
        var distance = GetOverheadLineDistance(trackInfo, olPoint);
        // The station is written twice, once always in full kilometre format and once in the
        // configured format. The enum number of that configured format sits between the two so the
        // choice can be read back.
        var values = new[]
        {
          olPoint.PointNumber ?? "",
          olPoint.GlobalStation.Format(GlobalStationFormat.FullKm, metricMeasurementStyle,cultureInfo) ?? "",
          $"{(int)globalStationFormat}",
          olPoint.GlobalStation.Format(globalStationFormat, metricMeasurementStyle,cultureInfo) ?? "",
          metricMeasurementStyle.Format(olPoint.Offset.Lateral,cultureInfo) ??"",
          metricMeasurementStyle.Format(olPoint.Offset.Height,cultureInfo) ?? "",
          metricMeasurementStyle.Format(distance,cultureInfo) ?? "",
          metricAngleMeasurementStyle.Format(trackInfo.GetCant(),cultureInfo) ?? "",
          Localizer.Get(olPoint.Type) ?? "",
          metricMeasurementStyle.Format(olPoint.Coordinate.X,cultureInfo)??"",
          metricMeasurementStyle.Format(olPoint.Coordinate.Y,cultureInfo)??"",
          metricMeasurementStyle.Format(olPoint.Coordinate.Z,cultureInfo)??"",
          $"{(int)olPoint.Type}"
        };
        writer.WriteCsvItem(values);
      }
    }

    /// <summary>
    /// Returns the height above the lower of the two rail heads. For example, rails at 100.10 and
    /// 100.25 with a point at 105.60 give 5.50.
    /// </summary>
    private double GetOverheadLineDistance(ITrackInfo trackInfo, OverheadLineTrackPoint overheadLinePoint)
    {
      var lowerElevation = Math.Min(trackInfo.LeftRailAtMidOfRailHead.Z, trackInfo.RightRailAtMidOfRailHead.Z);
      return overheadLinePoint.Coordinate.Z - lowerElevation;
    }

    private void ImportFromFile(string filename)
    {
      var olMeasurementStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Length);
      using (var reader = new CsvStreamReader(filename))
      {
        foreach (var values in reader.ReadCsvItems())
        {
          // Each row needs at least nine columns. Column 0 holds the point number, and columns 5
          // to 7 hold easting, northing and elevation, parsed with the length export style. Column
          // 8 holds a point type integer no greater than 2. The first row that fails shows an
          // error and ends the import, while rows already read stay in the line and are still
          // saved.
          if (values.Length < 9 || !olMeasurementStyle.TryParse(values[5], out var easting) || !olMeasurementStyle.TryParse(values[6], out var northing) || !olMeasurementStyle.TryParse(values[7], out var elevation) || !int.TryParse(values[8], out int pointTypeInt) || pointTypeInt > 2)
          {
            Dialogs.Show(Localizer.Get("InvalidDataException/Message"), Localizer.Get("InvalidDataException/Header"));
            break;
          }
          OverheadLinePointType pointType = (OverheadLinePointType)pointTypeInt;
          var pointNumber = values[0];
          var i = 1;
          var attachString = "";
          // A clashing number gets a suffix: if P5 and P5_1 exist, the imported point becomes
          // P5_2.
          while (OverheadLine.Points.Any(p => p.PointNumber == pointNumber + attachString))
          {
            attachString = $"_{i++}";
          }
          pointNumber += attachString;
          var p = new OverheadLinePoint(pointNumber, pointType, new Point3D(easting, northing, elevation));
          // Imported points go into the model line only, and ImportExecute rebuilds the displayed
          // list from it afterwards.
          OverheadLine.Points.Add(p);
        }
      }
      Save(_parent.AnalysisNode, OverheadLine.LineNumber);
    }

    public CommandBase DeletePointsCommandCommand => _deletePointsCommandCommand ??= new DelegateCommand(DeletePointsCommandExecute, DeletePointsCommandCanExecute, nameof(DeletePointsCommandCommand)).ListenOn(this, vm => vm.SelectedTrackPoints);

    private bool DeletePointsCommandCanExecute(object parameter)
    {
      // Deleting needs at least one selected row.
      return SelectedTrackPoints is not (null or { Length: 0 });
    }

    private void DeletePointsCommandExecute(object parameter)
    {
      // Each selected row is removed from both the list and the model line, and the result is
      // saved once at the end.
      foreach (var selectedTrackPoint in SelectedTrackPoints)
      {
        _trackPoints.Items.Remove(selectedTrackPoint);
        OverheadLine.Points.Remove(selectedTrackPoint.Point);
      }
      ExportCommand.RaiseCanExecuteChanged();
      Save(_parent.AnalysisNode, OverheadLine.LineNumber);
    }

    public CommandBase ExportCommand => _exportCommand ??= new DelegateCommand(ExportExecute, ExportCanExecute, nameof(ExportCommand));

    private bool ExportCanExecute(object parameter)
    {
      // The check reads the filtered view, so export is disabled when every point is hidden as
      // well as when none exist.
      return _trackPoints != null && !_trackPointsViewSource.View.IsEmpty;
    }

    private void ExportExecute(object parameter)
    {
      string filename;
      if (!ExportDialog.ExportFile("Comma Separated File|*.csv", out filename))
      {
        return;
      }
      ExportToFile(filename);
      Dialogs.Show(Localizer.Get("ExportFileSuccess/ExportSuccess"), Localizer.Get("ExportFileSuccess/ExportSuccessHeader"), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    public CommandBase ImportCommand => _importCommand ??= new DelegateCommand(ImportExecute, nameof(ImportCommand));

    private void ImportExecute(object parameter)
    {
      string filename;
      // A cancelled dialog leaves the name null or empty, which ends the command.
      Dialogs.OpenFile("CSV files|*.csv", out filename);
      if (string.IsNullOrEmpty(filename))
      {
        return;
      }
      ImportFromFile(filename);
      // The existing collection is refilled in place instead of replaced, so the current view
      // source keeps its filters and sort.
      TrackPoints.Clear();
      foreach (var item in GenerateTrackPoints(OverheadLine, Track))
      {
        TrackPoints.Add(item);
      }
      ExportCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// This iterator yields lazily, so the projection work happens while the caller enumerates;
    /// SetTrackPoints does that off the UI thread through ToList. Offsets are measured from the
    /// track centre of each projection.
    /// </summary>
    private static IEnumerable<OverheadLineTrackPoint> GenerateTrackPoints(OverheadLine line, BSplineTrack track)
    {
      // Poles are ordered by northing (Y), and neighbours in this array are treated as consecutive
      // spans. This branch emits nothing unless there are at least two poles, so a single pole is
      // not listed.
      var sortedPoints = line.Points.Where(p => p.Type.Equals(OverheadLinePointType.Pole)).OrderBy(p => p.Coordinate.Y).ToArray();
      if (sortedPoints.Length > 1 && track != null)
      {
        for (var i = 0; i < sortedPoints.Length - 1; i++)
        {
          if (track.TryProject(true, sortedPoints[i].Coordinate, true, out var projectionResult))
          {
            var offset = projectionResult.MeasureOffset(projectionResult.TrackCenter, true);
            yield return new OverheadLineTrackPoint(offset, projectionResult, sortedPoints[i]);
          }

          // A computed low point, named after both poles, is added between each pole pair. For
          // example, poles P1, P2 and P3 give P1, P1-P2, P2, P2-P3, P3, each one only if it
          // projects onto the track.
          if (line.TryGetMidPoint(sortedPoints[i], sortedPoints[i + 1], track, out var midPoint))
          {
            var pointNumber = $"{sortedPoints[i].PointNumber}-{sortedPoints[i + 1].PointNumber}";
            var p = new OverheadLinePoint(pointNumber, OverheadLinePointType.LowPoint, midPoint);
            if (track.TryProject(true, midPoint, true, out projectionResult))
            {
              var offset = projectionResult.MeasureOffset(projectionResult.TrackCenter, true);
              yield return new OverheadLineTrackPoint(offset, projectionResult, p);
            }
          }
        }

        // The loop stops one short so that it always has a pair for the midpoint, which is why the
        // last pole is projected here on its own.
        if (track.TryProject(true, sortedPoints[^1].Coordinate, true, out var result))
        {
          var offset = result.MeasureOffset(result.TrackCenter, true);
          yield return new OverheadLineTrackPoint(offset, result, sortedPoints[^1]);
        }
      }
      // Interval and custom points are projected one by one. Points that fail to project are
      // skipped, and a null track yields none of them.
      using var enu = line.Points.Where(p => p.Type.Equals(OverheadLinePointType.Interval) || p.Type.Equals(OverheadLinePointType.Custom)).GetEnumerator();
      while (enu.MoveNext())
      {
        if (track == null)
        {
          break;
        }
        if (track.TryProject(true, enu.Current.Coordinate, true, out var result))
        {
          var offset = result.MeasureOffset(result.TrackCenter, true);
          yield return new OverheadLineTrackPoint(offset, result, enu.Current);
        }
      }
    }
  }
}
