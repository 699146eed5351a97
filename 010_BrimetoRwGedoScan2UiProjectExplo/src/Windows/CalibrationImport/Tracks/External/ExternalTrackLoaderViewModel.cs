/*
 * Lets the user pick a CSV file of external track coordinates and shows, for each calibration
 * measurement, whether that file contains all of its sync point numbers. TryCreate first rejects
 * measurement sets that repeat a sync point number, then builds one MeasurementSyncPointsViewModel
 * per measurement. Setting CsvFileName reloads the file into sphere and track point lists, then
 * re-checks every measurement against the track points. The file has to be read before the
 * measurements are updated. Reference gauge and cant base are read from and written to the shared
 * WpfCoreSettings.Default, so every instance sees the same values.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using FluentValidation;
using log4net;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks.External;

public class ExternalTrackLoaderViewModel : ValidatableViewModelBase<ExternalTrackLoaderViewModel>
{
    /// <summary>
    /// Rows whose Code equals one of these strings go to SphereCoordinates or TrackCoordinates; any
    /// other code is logged and skipped.
    /// </summary>
    internal const string CSVCodeSphere = "10";
    internal const string CSVCodeTrack = "20";

    private static readonly ILog Logger = LogManager.GetLogger(nameof(ExternalTrackLoaderViewModel));
    private string? _csvFileName;
    private CommandBase? _okCommand;
    private double _trolleyPrismTargetHeight = 0.34;

    /// <summary>
    /// One set collects every sync point number seen so far, so this returns false with an error
    /// dialog as soon as a number repeats, whether inside one measurement or across two. For
    /// example, [S1, S2] followed by [S2, S3] fails on the second S2.
    /// MeasurementSyncPointsViewModel.Update relies on each number occurring only once.
    /// </summary>
    public static bool TryCreate(
        IEnumerable<ImportCalibrationMeasurementViewModel> measurements,
        out ExternalTrackLoaderViewModel? viewModel)
    {
        ArgumentNullException.ThrowIfNull(measurements);
        var measurementSyncPointViewModels = new List<MeasurementSyncPointsViewModel>();
        var measurementSyncPoints = new HashSet<string>();
        foreach (var measurement in measurements)
        {
            var hasDuplicateSyncPoints = measurement.SyncPointNos.Any(no => !measurementSyncPoints.Add(no));
            if (hasDuplicateSyncPoints)
            {
                Dialogs.Show(
                    Localizer.Get("ImportScanCalibrationExternalTrackDialog/DuplicateMeasurementSyncPointsMessage"),
                    Localizer.Get("ImportScanCalibrationExternalTrackDialog/AmbiguousPointNumberTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                viewModel = null;
                return false;
            }

            measurementSyncPointViewModels.Add(new(measurement.MeasurementName, measurement.SyncPointNos));
        }

        viewModel = new(measurementSyncPointViewModels.ToArray());
        return true;
    }

    [Obsolete("Designer only")]
    public ExternalTrackLoaderViewModel()
        : this([
            new("foo", ["a", "b"]) { HasCoordinates = true },
            new("barnabazzonk", ["S5", "S43"]),
        ]) { }

    public ExternalTrackLoaderViewModel(MeasurementSyncPointsViewModel[] measurements)
    {
        Measurements = measurements ?? [];
        SphereCoordinates = [];
        TrackCoordinates = [];
    }

    public MeasurementSyncPointsViewModel[] Measurements { get; }

    /// <summary>
    /// Setting either ReferenceGauge or CantBase raises change notification for both, so bindings
    /// to both re-read the shared settings after each edit.
    /// </summary>
    public double ReferenceGauge
    {
        get => WpfCoreSettings.Default.ReferenceGauge;
        set
        {
            WpfCoreSettings.Default.ReferenceGauge = value;
            OnPropertyChanged(nameof(ReferenceGauge));
            OnPropertyChanged(nameof(CantBase));
        }
    }

    public double CantBase
    {
        get => WpfCoreSettings.Default.CantBase;
        set
        {
            WpfCoreSettings.Default.CantBase = value;
            OnPropertyChanged(nameof(CantBase));
            OnPropertyChanged(nameof(ReferenceGauge));
        }
    }

    public double TrolleyPrismTargetHeight
    {
        get => _trolleyPrismTargetHeight;
        set
        {
            _trolleyPrismTargetHeight = value;
            OnPropertyChanged(nameof(TrolleyPrismTargetHeight));
        }
    }

    /// <summary>
    /// Assigning the current name does nothing. Otherwise the file is reloaded and the measurements
    /// re-checked before the name change is announced.
    /// </summary>
    public string? CsvFileName
    {
        get => _csvFileName;
        set
        {
            if (_csvFileName == value) return;
            _csvFileName = value;
            UpdateOnCsvFileChanged();
            UpdateMeasurements();
            OnPropertyChanged(nameof(CsvFileName));
        }
    }

    public ObservableCollection<ReferencePoint> SphereCoordinates { get; }

    public ObservableCollection<ReferencePoint> TrackCoordinates { get; }

    /// <summary>
    /// Enabled only while HasErrors is false.
    /// </summary>
    public CommandBase OkCommand => _okCommand ??= new DelegateCommand(_ => { }, _ => !HasErrors, nameof(OkCommand))
        .ListenOnValidationErrors(this);

    /// <summary>
    /// Always starts from empty lists, so a missing file or a null name leaves both collections
    /// empty. A repeated point Id anywhere in the file shows an error, clears everything read so
    /// far and stops. A file is therefore used whole or not at all.
    /// </summary>
    private void UpdateOnCsvFileChanged()
    {
        SphereCoordinates.Clear();
        TrackCoordinates.Clear();

        if (!File.Exists(CsvFileName))
        {
            return;
        }

        var unicIds = new HashSet<string>();
        using var reader = new ReferencePointsReader(CsvFileName);

        foreach (var item in reader.ReadCsvItems())
        {
            if (!unicIds.Add(item.Id))
            {
                Dialogs.Show(
                    Localizer.Get(
                        "ImportScanCalibrationExternalTrackDialog/PointIdsNotUniqueMessage",
                        item.Id),
                    Localizer.Get("ImportScanCalibrationExternalTrackDialog/PointIdsNotUniqueTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                SphereCoordinates.Clear();
                TrackCoordinates.Clear();
                return;
            }
            
            switch (item.Code)
            {
                case CSVCodeSphere:
                    Logger.Info("Valid sphere coordinate : " + item);
                    SphereCoordinates.Add(item);
                    break;
                case CSVCodeTrack:
                    Logger.Info("Valid trolley coordinate: " + item);
                    TrackCoordinates.Add(item);
                    break;
                default:
                    Logger.Warn($"Invalid code: {item.Id} ({item.Code})");
                    // skip everything else
                    break;
            }
        }
    }

    /// <summary>
    /// Runs after every file change, including a missing or rejected file. With no track points,
    /// each measurement that has sync points ends with HasCoordinates false.
    /// </summary>
    private void UpdateMeasurements()
    {
        foreach (var measurement in Measurements)
        {
            measurement.Update(TrackCoordinates);
            Logger.Info($"Measurement '{measurement.Name}' HasCoordinates={measurement.HasCoordinates}");
        }

        OnPropertyChanged(nameof(Measurements));
    }

    protected override IValidator<ExternalTrackLoaderViewModel> Validator() => new ExternalTrackLoaderValidator();
}

public class MeasurementSyncPointsViewModel : ViewModelBase
{
    private bool _hasCoordinates;

    public MeasurementSyncPointsViewModel(string name, string[] syncPoints)
    {
        Name = name;
        SyncPoints = syncPoints;
    }

    public string Name { get; }

    public string[] SyncPoints { get; }

    public bool HasCoordinates
    {
        get => _hasCoordinates;
        set
        {
            if (_hasCoordinates != value)
            {
                _hasCoordinates = value;
                OnPropertyChanged(nameof(HasCoordinates));
            }
        }
    }

    /// <summary>
    /// Counts the track points whose Id is one of the sync point numbers and requires that count to
    /// equal the number of sync points. This holds because track Ids are unique after loading and
    /// sync point numbers are unique per TryCreate. Example: sync points [S5, S43] against track
    /// Ids S5, S43 and T1 give 2 == 2, so true; with only S5 the count is 1, so false. An empty
    /// sync point list always gives true.
    /// </summary>
    internal void Update(IEnumerable<ReferencePoint> trackCoordinates)
    {
        var hasAllSyncPoints = trackCoordinates.Count(c => SyncPoints.Contains(c.Id)) == SyncPoints.Length;
        HasCoordinates = hasAllSyncPoints;
    }
}
