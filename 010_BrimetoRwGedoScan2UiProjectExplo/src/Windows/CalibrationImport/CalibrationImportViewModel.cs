/*
 * Runs a three-tab import wizard: tab 0 picks raw measurements, tab 1 assigns them to tracks, and
 * tab 2 loads reference points. SelectedTabIndex is the single shared state; button visibility,
 * tab visibility and command availability are all derived from it. Next loads the following tab's
 * view model from the current tab's output before advancing, so the tabs must be passed in order.
 * The raw selection is revalidated each time its checked count changes, and OK raises
 * DialogFinished once the reference points have no errors.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.RefPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport;

public class CalibrationImportViewModel : ViewModelBase
{

    #region Fields

    internal const double StationTolerance = 0.001;

    /// <summary>
    /// Holds the message returned by ValidateRawDataSelection; it is null while the current
    /// selection passes every check.
    /// </summary>
    private string _rawDataSelectionError;

    #endregion

    #region Properties

    #region SelectRawData

    public RawDataImportViewModel RawData { get; }

    public string RawDataSelectionError
    {
        get => _rawDataSelectionError;
        private set
        {
            // Skips the notification when the message is unchanged, so repeated identical
            // validation results raise no PropertyChanged.
            if (_rawDataSelectionError == value) return;
            _rawDataSelectionError = value;
            OnPropertyChanged(nameof(RawDataSelectionError));
        }
    }

    #endregion

    #region EvalTracks

    public CalibrationTracksImportViewModel CalibrationTracks { get; }

    #endregion

    #region RefPoints

    public CalibrationRefPointsImportViewModel CalibrationRefPoints { get; }

    #endregion

    #region TabNavigation

    private int _selectedTabIndex;

    /// <summary>
    /// The setter notifies every derived flag too, because those flags are computed from the index
    /// and raise no notifications of their own.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value) return;
            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
            OnPropertyChanged(nameof(IsBackButtonVisible));
            OnPropertyChanged(nameof(IsNextButtonVisible));
            OnPropertyChanged(nameof(IsOkButtonVisible));
            OnPropertyChanged(nameof(IsSecondTabVisible));
            OnPropertyChanged(nameof(IsThirdTabVisible));
        }
    }

    /// <summary>
    /// With tabs 0 to 2, Back shows from tab 1 on, Next shows on tabs 0 and 1, and OK shows only on
    /// tab 2; the second and third tabs stay visible once they have been reached.
    /// </summary>
    public bool IsBackButtonVisible => SelectedTabIndex > 0;
    public bool IsNextButtonVisible => SelectedTabIndex < 2;
    public bool IsOkButtonVisible => SelectedTabIndex == 2;
    public bool IsSecondTabVisible => SelectedTabIndex >= 1;
    public bool IsThirdTabVisible => SelectedTabIndex >= 2;

    private CommandBase _backCommand;
    public CommandBase BackCommand => _backCommand ??= new DelegateCommand(BackExecute, BackCanExecute, nameof(BackCommand))
        .ListenOn<CalibrationImportViewModel, bool>(this, vm => vm.IsBackButtonVisible);

    private bool BackCanExecute(object parameter) => IsBackButtonVisible;
    private void BackExecute(object parameter) => SelectedTabIndex--;

    private CommandBase _nextCommand;
    public CommandBase NextCommand => _nextCommand ??=
        new DelegateCommand(NextExecute, NextCanExecute, nameof(NextCommand))
            .ListenOn<CalibrationImportViewModel, int>(this, vm => vm.SelectedTabIndex)
            .ListenOn<CalibrationImportViewModel, bool>(this, vm => vm.IsNextButtonVisible)
            .ListenOn<RawDataImportViewModel, bool>(RawData, vm => vm.IsReadyForImport)
            .ListenOn<RawDataImportViewModel, int>(RawData, vm => vm.NumberOfItemsCheckedForImport)
            .ListenOn<CalibrationImportViewModel, string>(this, vm => vm.RawDataSelectionError)
            .ListenOn<CalibrationTracksImportViewModel, bool>(CalibrationTracks, vm => vm.HasErrors);

    /// <summary>
    /// Tab 0 needs the raw data ready, at least two items checked and no selection error, and tab 1 needs error-free
    /// track settings; on any other index Next is always disabled.
    /// </summary>
    private bool NextCanExecute(object parameter)
    {
        return SelectedTabIndex switch
        {
            0 => IsNextButtonVisible && RawData.IsReadyForImport && RawData.NumberOfItemsCheckedForImport >= 2
                 && RawDataSelectionError == null,
            1 => !CalibrationTracks.HasErrors,
            _ => false
        };
    }

    /// <summary>
    /// Each step fills the next tab from the current tab's results and then advances. Going back
    /// and forward again reloads that data. Any other index throws, and NextCanExecute never
    /// enables Next on such an index.
    /// </summary>
    private void NextExecute(object parameter)
    {
        int oldIndex = SelectedTabIndex;
        switch (oldIndex)
        {
            case 0:
                CalibrationTracks.Load(RawData.MeasurementsCheckedForImport);
                SelectedTabIndex++;
                break;
            case 1:
                CalibrationRefPoints.Load(CalibrationTracks.Measurements, CalibrationTracks.ReferencePoints);
                SelectedTabIndex++;
                break;
            default:
                throw new InvalidOperationException($"navigate from TabControl.SelectedIndex={SelectedTabIndex}");
        }
    }

    /// <summary>
    /// Returns the localized message of the first check that fails, or null when all checks pass;
    /// later checks are not run once one has failed.
    /// </summary>
    private string ValidateRawDataSelection()
    {
        var checkedItems = RawData.MeasurementsCheckedForImport.ToArray();

        // ok when all selected measurements are consistent
        // * their number is even
        // * the selected items describes the same instrument with the same geometry
        // * the number of measurements for each scan rotation is even
        // * their scanning mode is track and they are not longer than 20 m
        int itemCount = checkedItems.Length;
        if (itemCount == 0) return Localizer.Get("ImportScanCalibrationDialog/ErrorNoImportMeasurementsSelected");
        // For example, three checked items fail here even if each one is valid on its own.
        if ((itemCount % 2) != 0)
            return Localizer.Get("ImportScanCalibrationDialog/ErrorOddImportSelection");

        // Every scanner is compared loosely with the first one, ignoring configuration; with four
        // items, items 1 to 3 are each compared with item 0.
        var scanGeometries = checkedItems.Select(s => s.Measurement.Scanner).ToArray();
        for (int i = 1; i < itemCount; i++)
        {
            if (!scanGeometries[i].IsSimilarTo(scanGeometries[0], checkScanRotation: false, ignoreConfiguration: true))
                return Localizer.Get("ImportScanCalibrationDialog/ErrorGeometriesDontMatch");
        }

        // Groups scanners by the minimum scan-rotation angle of their first device and needs every
        // group to be even: angles {a, a, b, b} pass, {a, a, a, b} fail with the geometry error.
        if (scanGeometries.GroupBy(g =>
            {
                int deviceId = g.Devices.First().DeviceId;
                g.GetScanRotation(/*rotateDymod:*/true, out var minAngle, out _, out _, deviceId);
                return minAngle;
            }).Any(grp => grp.Count() % 2 != 0))
            return Localizer.Get("ImportScanCalibrationDialog/ErrorGeometriesDontMatch");


        // Each measurement must be in track mode and span at most 20 in odometer from its first to
        // its last sync item. Odometer 3.0 to 24.5 gives 21.5 and fails; the absolute value makes
        // a decreasing odometer count the same.
        foreach (var mtd in checkedItems.Select(s => s.Measurement.TrolleyData))
        {
            if (mtd.ScanningMode != ScanningMode.Track)
                return Localizer.Get("ImportScanCalibrationDialog/ErrorInvalidScanModeSelected");

            var items = mtd.SynchronizationItems.ToArray();
            if (Math.Abs(items.Last().Odometer - items.First().Odometer) > 20)
                return Localizer.Get("ImportScanCalibrationDialog/ErrorTooLongCalibrationMeasurement");
        }

        return null;
    }
    #endregion

    #region OK

    private CommandBase _okCommand;
    public CommandBase OkCommand => _okCommand ??= new DelegateCommand(OkExecute, OkCanExecute, nameof(OkCommand))
        .ListenOn<CalibrationImportViewModel, bool>(this, vm => vm.IsOkButtonVisible)
        .ListenOnValidationErrors(CalibrationRefPoints);

    /// <summary>
    /// OK needs the last tab and no validation errors on the reference points.
    /// </summary>
    private bool OkCanExecute(object parameter) => IsOkButtonVisible && !CalibrationRefPoints.HasErrors;

    private void OkExecute(object parameter)
    {
        // Only raises the event, with no data attached.
        DialogFinished?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<EventArgs> DialogFinished;

    #endregion

    #endregion

    #region ctor

    /// <summary>
    /// Required for the WPF designer only: Do not call other contructors!
    /// </summary>
    [Obsolete("Designer only")]
    public CalibrationImportViewModel()
    {
    }

    /// <summary>
    /// Builds the three child view models for the owner window and recomputes the selection error
    /// whenever the raw data's checked count changes.
    /// </summary>
    public CalibrationImportViewModel(System.Windows.Window owner)
    {
        RawData = new RawDataImportViewModel(owner);
        CalibrationTracks = new CalibrationTracksImportViewModel(owner);
        CalibrationRefPoints = new CalibrationRefPointsImportViewModel(owner);

        RawData.PropertyChanged +=
            (_, args) =>
            {
                // Other raw-data property changes leave RawDataSelectionError as it was.
                if (args.PropertyName == nameof(RawData.NumberOfItemsCheckedForImport))
                {
                    RawDataSelectionError = ValidateRawDataSelection();
                }
            };
    }

    #endregion
}
