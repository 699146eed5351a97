/*
 * Gathers the inputs for the PDF calibration report. On load, it reads the scanner model, serial
 * number and firmware from the raw scan on a worker thread. Meanwhile the user edits the address,
 * issuer and logo path, and each edit is written straight into AppSettings. OkCommand runs only
 * when the view model is not busy, validation passes and AppArmor.Check(201) succeeds. It asks for
 * a target file, renders the report from the calibration, statistics, logo and setup screenshot,
 * opens the PDF and closes the dialog with a true result.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;

using FluentValidation;

using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Devices.Scanners.Calibration;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.IO.Pdf.Exports;
using Brimeto.Rw.Plugins;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.TGL;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationReport;

/// <summary>
/// ViewModel for the <see cref="CalibrationReportDialog"/>
/// </summary>
public class CalibrationReportViewModel : ValidatableViewModelBase<CalibrationReportViewModel>
{
    private static readonly ILog Logger = LogManager.GetLogger(nameof(CalibrationReportViewModel));

    private readonly ScannerCalibration _calib;
    private readonly ScannerCalibrationStatistics _stats;
    /// <summary>
    /// Report model given to the PDF export; the scanner fields are filled by LoadScannerDetails
    /// and the address and issuer by the property setters.
    /// </summary>
    private readonly CalibrationReportData _data;
    private readonly Bitmap _setupScreenshot;
    private readonly ScannerType _scannerType;
    private readonly IRawScan _scan;

#pragma warning disable 649
    private CommandBase _okCommand;

    private bool _isBusy;
#pragma warning restore 649

    /// <summary>
    /// Initializes a new <see cref="CalibrationReportViewModel"/> for design mode only
    /// </summary>
    [Obsolete("Designer only")]
    public CalibrationReportViewModel()
    {
        _data = new CalibrationReportData
        {
            Address = "Musterfirma\n" +
                      "Musterstraße 123\n" +
                      "98765 Musterstadt",
            Issuer = "Max Mustermann",
        };
    }

    /// <summary>
    /// Initializes a new <see cref="CalibrationReportViewModel"/>
    /// </summary>
    /// <param name="calib">The <see cref="ScannerCalibration"/></param>
    /// <param name="stats">The <see cref="ScannerCalibrationStatistics"/></param>
    /// <param name="setupScreenshot">The screenshot of the measurement setup used for the calibration</param>
    /// <param name="scannerType">The <see cref="ScannerType"/> used for this calibration</param>
    /// <param name="scan">The raw scan FRD, CSL or LS file</param>
    public CalibrationReportViewModel(ScannerCalibration calib, ScannerCalibrationStatistics stats, Bitmap setupScreenshot, ScannerType scannerType, IRawScan scan)
    {
        // The calibration, the statistics and the screenshot are required; a null value for any of
        // them throws ArgumentNullException.
        _calib = calib ?? throw new ArgumentNullException();
        _stats = stats ?? throw new ArgumentNullException();
        _setupScreenshot = setupScreenshot ?? throw new ArgumentNullException();
        // The address and issuer start from the values last stored in AppSettings, so the user
        // does not have to retype them for each report.
        _data = new CalibrationReportData
        {
            Application = $"GEDO Scan Office {Utilities.GetPublishedVersion()}",
            Address = AppSettings.Default.CalibrationReportAddress,
            Issuer = AppSettings.Default.CalibrationReportIssuer,
        };
        _scannerType = scannerType;
        _scan = scan;
    }

    /// <summary>
    /// Invoked when the window containing this view is loaded
    /// </summary>
    public async Task OnLoadedAsync()
    {
        IsBusy = true;
        try
        {
            // Scan loading runs on the thread pool so the UI stays responsive. The await resumes
            // on the dispatcher thread, so the notifications that follow are raised on the UI
            // thread.
            await Task.Run(LoadScannerDetails);
        }
        catch (Exception ex)
        {
            // The failure is only logged. Fields not yet assigned stay null and show as empty,
            // e.g. the suggested file name would then become "Calibration report  .pdf".
            Logger.Error($"Failed to load scanner metadata", ex);
        }

        // Reached after both success and failure, which re-enables OkCommand through its ListenOn
        // on IsBusy.
        IsBusy = false;

        // These three properties read through to _data and have no setters, so bindings only learn
        // of the loaded values from these manual notifications.
        OnPropertyChanged(nameof(ScannerModel));
        OnPropertyChanged(nameof(ScannerSerialNo));
        OnPropertyChanged(nameof(ScannerFirmware));
    }

    /// <summary>
    /// Indicates whether the view-model is busy or not
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            // The equality guard avoids raising notifications, and re-evaluating the command, when
            // the value is unchanged.
            if (_isBusy != value)
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
    }

    /// <summary>
    /// Model of the scanner used for this calibration
    /// </summary>
    public string ScannerModel => _data.ScannerModel;

    /// <summary>
    /// Serial number of the scanner used for this calibration
    /// </summary>
    public string ScannerSerialNo => _data.ScannerSerialNo;

    /// <summary>
    /// Firmware version of the scanner used for this calibration
    /// </summary>
    public string ScannerFirmware => _data.ScannerFirmware;

    /// <summary>
    /// Address freely editable for display on the report
    /// </summary>
    public string Address
    {
        get => _data.Address;
        set
        {
            if (_data.Address != value)
            {
                _data.Address = value;
                // Stores every edit in AppSettings.Default, from which the constructor takes the
                // initial address for later dialogs.
                AppSettings.Default.CalibrationReportAddress = value;
                OnPropertyChanged(nameof(Address));
            }
        }
    }

    /// <summary>
    /// Issuer freely editable for display on the report
    /// </summary>
    public string Issuer
    {
        get => _data.Issuer;
        set
        {
            if (_data.Issuer != value)
            {
                _data.Issuer = value;
                AppSettings.Default.CalibrationReportIssuer = value;
                OnPropertyChanged(nameof(Issuer));
            }
        }
    }

    /// <summary>
    /// Filename of the logo to be displayed on the report
    /// </summary>
    /// <remarks>Stored in <see cref="AppSettings.CalibrationReportLogoFile"/></remarks>
    public string CustomerLogoFilename
    {
        // Has no backing field: the logo path lives only in AppSettings.
        get => AppSettings.Default.CalibrationReportLogoFile;
        set
        {
            if (AppSettings.Default.CalibrationReportLogoFile != value)
            {
                AppSettings.Default.CalibrationReportLogoFile = value;
                OnPropertyChanged(nameof(CustomerLogoFilename));
            }
        }
    }

    /// <summary>
    /// The command to export the report to the designated pdf
    /// </summary>
    public CommandBase OkCommand => _okCommand ??= new DelegateCommand(OkExecute, OkCanExecute)
        .ListenToAppArmorChanges()
        .ListenOnValidationErrors(this)
        .ListenOn(this, vm => vm.IsBusy);
    /// <summary>
    /// All three conditions must hold. IsBusy blocks export while the scanner details are still
    /// loading.
    /// </summary>
    private bool OkCanExecute(object parameter)
        => IsBusy is false && HasErrors is false && AppArmor.Check(201);
    private void OkExecute(object parameter)
    {
        // The three editable fields are notified before HasErrors is read. If errors remain,
        // nothing is exported and the dialog stays open.
        OnPropertyChanged(nameof(Address));
        OnPropertyChanged(nameof(Issuer));
        OnPropertyChanged(nameof(CustomerLogoFilename));
        if (HasErrors)
        {
            return;
        }

        // The parameter is the dialog window itself, bound through ElementName=ParentDlg. It is
        // used as owner of the save dialog and to close with DialogResult.
        var dlg = (Window)parameter;
        // The suggested name is built from the loaded details, e.g. model "A" with serial "7"
        // gives "Calibration report A 7.pdf". Cancelling returns and leaves the dialog open.
        if (!ExportDialog.ExportFile("Portable Document Format|*.pdf", $"Calibration report {ScannerModel} {ScannerSerialNo}.pdf", out var fileName, dlg))
        {
            return;
        }

        // The logo bitmap is disposed right after Save. The setup screenshot passed to the
        // constructor is not disposed here.
        using (var logo = (Bitmap)Image.FromFile(CustomerLogoFilename))
        {
            // Distances in the report use the unit system UnitsManager holds at the moment of
            // export.
            new Brimeto.Rw.IO.Pdf.Exports.CalibrationReport(_data, _calib, _stats, logo, _setupScreenshot, UnitsManager.DistanceUnitSystem).Save(fileName);
        }

        try
        {
            // UseShellExecute = true opens the PDF with the application associated with .pdf
            // files. If that fails, it is only logged, since the report is already saved.
            Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Logger.Error($"Failed to open PDF file", ex);
        }

        // Setting DialogResult closes the modal dialog and reports success to the caller.
        dlg.DialogResult = true;
    }

    /// <inheritdoc />
    protected override IValidator<CalibrationReportViewModel> Validator()
        => new CalibrationReportValidator();

    private void LoadScannerDetails()
    {
        var scannerType = _scannerType;
        var scan = _scan;

        // The reader is picked by scanner type through the plugin broker. The loaded scan is
        // disposed once the three details are read.
        var scanReader = PluginBroker.Instance.GetScanReaderFor(scannerType);
        using (scanReader.LoadScan(scan, false))
        {
            // Each detail falls back to "N/A" when the reader cannot provide it, e.g. a scan
            // without firmware information shows "N/A" for firmware only.
            _data.ScannerModel = scanReader.TryGetScannerType(out var scannerModel) ? scannerModel : "N/A";
            _data.ScannerSerialNo = scanReader.TryGetSerialNo(out var scannerSerialNo) ? scannerSerialNo : "N/A";
            _data.ScannerFirmware = scanReader.TryGetFirmwareVersion(out var scannerFirmware) ? scannerFirmware : "N/A";
        }
    }
}
