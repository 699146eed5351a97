/*
 * Wraps the calibration of one scanner, the left or the right one, chosen by DeviceId, for
 * display. Setting Calibration raises notifications for the original and calibrated device
 * geometry, which both read from it, and rebuilds Statistics only when the calibration is valid.
 * The quality-report command is enabled only while Statistics is non-null. The report command is
 * created on first use from the shared ScanCalibrationViewModel and this instance. Disposing this
 * view model also disposes that ScanCalibrationViewModel, so it must not be used afterwards.
 */
using System;

using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Calibrations;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Devices.Scanners.Calibration;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration;

/// <summary>
/// ViewModel for the calibration result of a single device (left- or right scanner)
/// </summary>
public sealed class ScanDeviceCalibrationResultViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Shared calibration view model, handed to CreateCalibrationReportCommand and disposed in
    /// Dispose.
    /// </summary>
    private readonly ScanCalibrationViewModel _calibVm;

#pragma warning disable 649
    private ScannerCalibration _calibration;
    private ScannerCalibrationStatistics _statistics;

    private CommandBase _showQualityReportCommand;
    private CommandBase _createCalibrationReportCommand;
#pragma warning restore 649

    /// <summary>
    /// Initializes a new <see cref="ScanDeviceCalibrationResultViewModel"/> for design mode only
    /// </summary>
    [Obsolete("Designer only")]
    public ScanDeviceCalibrationResultViewModel()
    {
        // Gives the designer an empty calibration view model and DeviceId 0, so bindings can
        // resolve without real data.
        _calibVm = new ScanCalibrationViewModel(Array.Empty<ScanCalibrationMeasurementViewModel>(), null);
        DeviceId = 0;
    }

    /// <summary>
    /// Initializes a new <see cref="ScanDeviceCalibrationResultViewModel"/>
    /// </summary>
    /// <param name="scanCalibrationViewModel">The <see cref="ScanCalibrationViewModel"/></param>
    /// <param name="deviceId">The ID of the device this view model is contained for (left or right scanner)</param>
    public ScanDeviceCalibrationResultViewModel(ScanCalibrationViewModel scanCalibrationViewModel, int deviceId)
    {
        _calibVm = scanCalibrationViewModel;
        DeviceId = deviceId;
    }

    /// <summary>
    /// The ID of the device this view model is contained for (left or right scanner)
    /// </summary>
    public int DeviceId { get; }

    /// <summary>
    /// The <see cref="ScannerCalibration"/> performed on the <see cref="DeviceId"/>
    /// </summary>
    public ScannerCalibration Calibration
    {
        get => _calibration;
        set
        {
            _calibration = value;
            OnPropertyChanged(nameof(Calibration));
            // OriginalDevice and CalibratedDevice are computed from Calibration and have no
            // setters of their own, so they must be notified here; without these calls, bound
            // views would keep showing the previous geometry.
            OnPropertyChanged(nameof(OriginalDevice));
            OnPropertyChanged(nameof(CalibratedDevice));

            // A null or invalid calibration clears Statistics, which through ListenOn disables
            // ShowQualityReportCommand.
            if (value != null && value.IsValid)
            {
                Statistics = new ScannerCalibrationStatistics(value);
            }
            else
            {
                Statistics = null;
            }
        }
    }

    /// <summary>
    /// The device, which was the base of the calibration
    /// </summary>
    public ScanGeometryDevice OriginalDevice => Calibration?.ScanGeometry[DeviceId];

    /// <summary>
    /// The device, which is the result from the <see cref="Calibration"/>
    /// </summary>
    public ScanGeometryDevice CalibratedDevice => Calibration?.CalibratedScanGeometry[DeviceId];

    /// <summary>
    /// Contains statistics about this <see cref="Calibration"/>
    /// </summary>
    public ScannerCalibrationStatistics Statistics
    {
        get => _statistics;
        set
        {
            _statistics = value;
            OnPropertyChanged(nameof(Statistics));
        }
    }

    /// <summary>
    /// Created on first access; ListenOn re-queries CanExecute whenever Statistics changes.
    /// </summary>
    public CommandBase ShowQualityReportCommand => _showQualityReportCommand ??=
        new DelegateCommand(ShowQualityReportExecute, ShowQualityReportCanExecute)
            .ListenOn(this, vm => vm.Statistics);
    private bool ShowQualityReportCanExecute(object parameter)
        => Statistics != null;
    private void ShowQualityReportExecute(object parameter)
    {
        // Copies Statistics to a local so that the null check and the dialog both use the same
        // instance.
        var stats = Statistics;
        if (stats != null)
        {
            var dlg = new ScanCalibrationStatisticsDialog(stats);
            // Show is non-modal, so every execution opens another statistics window next to the
            // existing ones.
            dlg.Show();
        }
    }

    /// <summary>
    /// The command used to create a calibration report
    /// </summary>
    public CommandBase CreateCalibrationReportCommand => _createCalibrationReportCommand ??=
        new CreateCalibrationReportCommand(_calibVm, this);

    /// <summary>
    /// Disposes the resources used by this <see cref="ScanDeviceCalibrationResultViewModel"/>
    /// </summary>
    public void Dispose()
    {
        // Disposes the view model passed to the constructor, which this class does not create in
        // the main constructor.
        _calibVm?.Dispose();
    }
}
