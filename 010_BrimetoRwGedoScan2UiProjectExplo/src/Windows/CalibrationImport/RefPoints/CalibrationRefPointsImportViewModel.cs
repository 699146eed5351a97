/*
 * Collects calibration reference points, keyed by point number, from job files, CSV files or a
 * supplied list. It measures each point's horizontal distance to the tracks assigned to the
 * calibration measurements. AddOrReplace computes a point's distance at insertion from whatever
 * tracks are stored at that moment, so Load must store the tracks first. RefPointsView shows the
 * list live-sorted by distance, nearest first. ValidReferencePoints passes on only points without
 * validation errors and with a known distance. Each row wraps either an editable total station
 * observation, recomputed when prism constant or heights change, or a fixed CSV coordinate.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using FluentValidation;
using log4net;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;
using Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.RefPoints;

public class CalibrationRefPointsImportViewModel : ValidatableViewModelBase<CalibrationRefPointsImportViewModel>
{
    private static readonly ILog Logger = LogManager.GetLogger(nameof(CalibrationRefPointsImportViewModel));
    private readonly Window? _owner;
    private CommandBase? _loadJobFileCommand;
    private CommandBase? _loadCsvFileCommand;

    [Obsolete("Designer only")]
    public CalibrationRefPointsImportViewModel()
        : this(owner: null) { }

    /// <summary>
    /// Starts empty, so points added before Load get a NaN distance.
    /// </summary>
    private RecTrackData[] _assignedTracks = [];

    public CalibrationRefPointsImportViewModel(Window? owner)
    {
        _owner = owner;
        RefPoints = [];
        // Live sorting re-sorts rows whenever DistanceToTrack raises a change, and its setter does
        // so on every assignment.
        RefPointsView = new ListCollectionView(RefPoints)
        {
            IsLiveSorting = true,
            SortDescriptions =
            {
                new(nameof(CalibrationRefPointViewModel.DistanceToTrack), ListSortDirection.Ascending),
            },
        };
    }

    public ObservableCollection<CalibrationRefPointViewModel> RefPoints { get; }

    public ICollectionView RefPointsView { get; }

    /// <summary>
    /// Rebuilt from the current rows on every enumeration. A NaN distance, meaning no tracks were
    /// assigned, excludes a point.
    /// </summary>
    public IEnumerable<ReferencePoint> ValidReferencePoints =>
        RefPoints.Where(w => !w.HasErrors && !double.IsNaN(w.DistanceToTrack))
            .Select(s => new ReferencePoint(s.PtNo, s.RefPoint, s.Code));

    /// <summary>
    /// Replaces both the assigned tracks and the whole list. The tracks are taken from the
    /// measurements before any point is added, so new distances use them. Duplicate point numbers
    /// in refPoints collapse to the last one.
    /// </summary>
    public void Load(IEnumerable<ImportCalibrationMeasurementViewModel> measurements,
        List<CalibrationRefPointViewModel> refPoints)
    {
        ArgumentNullException.ThrowIfNull(refPoints);
        _assignedTracks = measurements.Select(s => s.AssignedTrack.Data).ToArray();
        RefPoints.Clear();
        foreach (var refPoint in refPoints)
        {
            AddOrReplace(refPoint);
        }

        Logger.Info($"Updating track-distances of {RefPoints.Count} ref points...");
        foreach (var rp in RefPoints)
        {
            UpdateTrackDistance(rp, _assignedTracks);
        }

        Logger.Info("Track-distances updated successfully.");

        OnPropertyChanged(nameof(ValidReferencePoints));
    }

    public CommandBase LoadJobFileCommand => _loadJobFileCommand ??=
        new DelegateCommand(LoadJobFileExecute, nameof(LoadJobFileCommand));

    /// <summary>
    /// Adds or replaces points from a chosen job file. A cancelled dialog or a load error leaves
    /// the list unchanged, and the error is only logged.
    /// </summary>
    private void LoadJobFileExecute(object parameter)
    {
        var initialDirectory = GedoScan2Project.Current.BaseDirectory;
        if (!Dialogs.OpenFile("GEDO Rec Job Files|*.job", out var filename, initialDirectory, _owner))
        {
            return;
        }

        GedoRecJobFile? job;
        try
        {
            Logger.Info($"Loading JOB '{filename}'...");
            job = GedoRecJobFileReader.Load(filename);
        }
        catch (Exception e)
        {
            Logger.Error($"Failed to open '{filename}'", e);
            return;
        }

        AddOrReplace(job.ReferencePoints.Values);
        OnPropertyChanged(nameof(ValidReferencePoints));
        Logger.Info("Loading JOB done");
    }

    public CommandBase LoadCsvFileCommand => _loadCsvFileCommand ??=
        new DelegateCommand(LoadCsvFileExecute, nameof(LoadCsvFileCommand));

    private void LoadCsvFileExecute(object parameter)
    {
        var initialDirectory = GedoScan2Project.Current.BaseDirectory;
        var filter = "Reference Points File|*.csv";
        if (!Dialogs.OpenFile(filter, out var filename, initialDirectory, _owner))
        {
            return;
        }

        // Points are added as they are read, so a failure part-way keeps the rows read before it.
        // The change notification below is raised in either case.
        try
        {
            Logger.Info($"Loading CSV '{filename}'...");
            using var reader = new ReferencePointsReader(filename);
            foreach (var item in reader.ReadCsvItems())
            {
                AddOrReplace(new CalibrationRefPointViewModel(item));
            }

            Logger.Info("Loading CSV done");
        }
        catch (Exception ex)
        {
            Logger.Error($"Loading CSV '{filename}' failed", ex);
        }

        OnPropertyChanged(nameof(ValidReferencePoints));
    }

    protected override IValidator<CalibrationRefPointsImportViewModel> Validator() =>
        new CalibrationRefPointsImportValidator();

    /// <summary>
    /// Null input does nothing. Each observation is wrapped in a new editable row and merged one at
    /// a time, so a later duplicate in the same batch replaces an earlier one.
    /// </summary>
    protected void AddOrReplace(IEnumerable<TotalStationPoint>? refPoints)
    {
        if (refPoints is null)
        {
            return;
        }

        foreach (var refPoint in refPoints)
        {
            AddOrReplace(new CalibrationRefPointViewModel(refPoint));
        }
    }

    /// <summary>
    /// Point numbers match case-insensitively, so 's1' replaces an existing 'S1' in place and keeps
    /// its position in RefPoints. The distance is computed before the row enters the collection.
    /// </summary>
    private void AddOrReplace(CalibrationRefPointViewModel newItem)
    {
        UpdateTrackDistance(newItem, _assignedTracks);
        for (int i = 0; i < RefPoints.Count; i++)
        {
            var ptNo = RefPoints[i].PtNo;
            if (string.Equals(ptNo, newItem.PtNo, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Warn($"Replaceing duplicate '{ptNo}' with new item");
                RefPoints[i] = newItem;
                return;
            }
        }

        Logger.Info($"Adding '{newItem.PtNo}'");
        RefPoints.Add(newItem);
    }

    /// <summary>
    /// Compares only the point's X and Y with track center easting and northing, so height is
    /// ignored. Each pair of consecutive samples forms a segment, and the smallest squared distance
    /// over all segments of all tracks is kept. Square root is increasing, so taking it once at the
    /// end gives the same minimum; a best squared distance of 9 yields 3. With no tracks the result
    /// is NaN. Tracks with fewer than two samples add no segment, and if no track has one the
    /// result is the square root of double.MaxValue.
    /// </summary>
    private static void UpdateTrackDistance(CalibrationRefPointViewModel rp, RecTrackData[]? tracks)
    {
        if (tracks is null || tracks.Length == 0)
        {
            rp.DistanceToTrack = double.NaN;
            return;
        }

        var rpp = rp.RefPoint;
        var p = new Point2D(rpp.X, rpp.Y);

        double minSquaredDist = double.MaxValue;
        foreach (var track in tracks)
        {
            var rows = track.Data;
            for (int i = 1; i < rows.Count; i++)
            {
                var prev = rows[i - 1];
                var next = rows[i];

                var prevPoint = new Point2D(prev.TrackCenterEasting, prev.TrackCenterNorthing);
                var nextPoint = new Point2D(next.TrackCenterEasting, next.TrackCenterNorthing);
                var squaredDist = LineSegment2D.SquaredDistanceToLineSegment(p, prevPoint, nextPoint);
                if (squaredDist < minSquaredDist)
                {
                    minSquaredDist = squaredDist;
                }
            }
        }

        rp.DistanceToTrack = Math.Sqrt(minSquaredDist);
    }
}

/// <summary>
/// Row for one reference point. Built from a TotalStationPoint, it is editable and its coordinates
/// follow the observation. Built from a ReferencePoint, it holds fixed coordinates, and its prism
/// constant and heights read as NaN and ignore writes.
/// </summary>
public class CalibrationRefPointViewModel : ValidatableViewModelBase<CalibrationRefPointViewModel>
{
    private readonly TotalStationPoint? _totalStationPoint;
    private double _prismTargetHeight;
    private double _sphereCenterHeight;
    private Point3D _refPoint;
    private double _distanceToTrack;

    public CalibrationRefPointViewModel(TotalStationPoint tsp)
    {
        _totalStationPoint = tsp ?? throw new ArgumentNullException(nameof(tsp));
        _prismTargetHeight = tsp.TargetHeight;
        // The prism height starts at the observation's target height and the sphere center height
        // at zero, so the first height edit keeps their difference. Starting at 0.5 and setting
        // PrismTargetHeight to 0.6 gives 0.6 - 0 = 0.6.
        _sphereCenterHeight = 0;

        PtNo = tsp.PtNo;
        Code = tsp.Code;
        RefPoint = GetRefPoint(tsp);
    }

    public CalibrationRefPointViewModel(ReferencePoint rp)
    {
        ArgumentNullException.ThrowIfNull(rp);
        _totalStationPoint = null;

        PtNo = rp.Id;
        Code = rp.Code;
        RefPoint = rp.Point;
    }

    public string PtNo { get; }

    public string? Code { get; }

    public Point3D RefPoint
    {
        get => _refPoint;
        private set
        {
            if (_refPoint != value)
            {
                _refPoint = value;
                OnPropertyChanged(nameof(RefPoint));
            }
        }
    }

    public bool IsEditable => _totalStationPoint is not null;

    public double PrismConstant
    {
        get
        {
            if (!IsEditable)
            {
                return double.NaN;
            }

            return _totalStationPoint.PrismConstant;
        }
        set
        {
            if (!IsEditable)
            {
                return;
            }

            // Writes into the wrapped observation, then recomputes RefPoint from it.
            _totalStationPoint.PrismConstant = value;
            OnPropertyChanged(nameof(PrismConstant));
            RefPoint = GetRefPoint(_totalStationPoint);
        }
    }

    public double PrismTargetHeight
    {
        get
        {
            if (!IsEditable)
            {
                return double.NaN;
            }

            return _prismTargetHeight;
        }
        set
        {
            if (!IsEditable)
            {
                return;
            }

            _prismTargetHeight = value;
            OnPropertyChanged(nameof(PrismTargetHeight));
            UpdateTotalStationPoint();
        }
    }

    public double SphereCenterHeight
    {
        get
        {
            if (!IsEditable)
            {
                return double.NaN;
            }

            return _sphereCenterHeight;
        }
        set
        {
            if (!IsEditable)
            {
                return;
            }

            _sphereCenterHeight = value;
            OnPropertyChanged(nameof(SphereCenterHeight));
            UpdateTotalStationPoint();
        }
    }

    /// <summary>
    /// Raises change notification on every set, even for an unchanged value, which also re-sorts
    /// RefPointsView.
    /// </summary>
    public double DistanceToTrack
    {
        get => _distanceToTrack;
        set
        {
            _distanceToTrack = value;
            OnPropertyChanged(nameof(DistanceToTrack));
        }
    }

    protected override IValidator<CalibrationRefPointViewModel> Validator() =>
        new CalibrationRefPointValidator();

    /// <summary>
    /// Only reached from the height setters, which have already returned when no observation is
    /// wrapped.
    /// </summary>
    private void UpdateTotalStationPoint()
    {
        _totalStationPoint!.TargetHeight = _prismTargetHeight - _sphereCenterHeight;
        RefPoint = GetRefPoint(_totalStationPoint);
    }

    private static Point3D GetRefPoint(TotalStationPoint tsp)
    {
        return tsp.ToReferencePoint().Point;
    }
}

/// <summary>
/// Requires a non-empty dictionary: null throws ArgumentNullException and an empty one throws
/// ArgumentException. ToString gives the count and keys, e.g. '2 ref points: [S1|S2]'.
/// </summary>
public sealed class ReferencePointsLoadedEventArgs : EventArgs
{
    public ReferencePointsLoadedEventArgs(Dictionary<string, TotalStationPoint> points)
    {
        ReferencePoints = points ?? throw new ArgumentNullException(nameof(points));
        if (points.Count == 0)
        {
            throw new ArgumentException("empty");
        }
    }

    public Dictionary<string, TotalStationPoint> ReferencePoints { get; }

    public override string ToString()
    {
        return $"{ReferencePoints.Count} ref points: [{string.Join("|", ReferencePoints.Keys)}]";
    }
}
