/*
 * Feeds the information panel for the selected measurement node. Assigning Measurement copies
 * scanner geometry, IMU alignment and GNSS antenna values from the raw data into bindable
 * properties, preferring the mother node's raw data. Both edit paths call InvalidatePreprocessing
 * before any file is written: antenna height goes through AntennaEditCommand and scan geometry
 * through WriteGeometryAndUpdate. That call may delete synchronized or preprocessed data and
 * reselect a different node. The node's PropertyChanged event is watched so that CanEdit follows
 * its BackgroundJob.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using log4net;
using Brimeto.Rw.Core.Devices.GNSS;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Export;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Calibrations;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSEditor;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Information;
// measurement information

public class MeasurementInformationViewModel : AvalonToolBase
{
    private const string Header = "MeasurementInformation";

    /// <summary>
    /// Holds the only selection state. It is set only through Measurement, which keeps the
    /// PropertyChanged subscription paired with the current node.
    /// </summary>
    private MeasurementNodeViewModel? _node;

    /// <summary>
    /// A child measurement shows its mother's scanner, IMU and GNSS data. Only a node without a
    /// mother, or whose mother has no raw data, falls back to its own RawData.
    /// </summary>
    private ImportedRawData? RawData
    {
        get { return _node?.MotherNode?.RawData ?? _node?.RawData; }
    }

    /// <summary>
    /// Scanner, TrolleySerialNumber, the tower values, ScanDevices and the calibration and config
    /// strings are all computed from this field on read, so the ScanGeometry setter must announce
    /// each of them.
    /// </summary>
    private ScanGeometry? _scanGeometry;
    
    private string? _imuSerialNumber;
    private double _initialLatitude;
    private double _initialLongitude;
    private double _initialHeight;
    private double _antennaHeight;
    private double _antennaOffset;
    private string? _antennaType;
    private string? _measurementTime;
    private string? _measurementDate;
    private CommandBase? _towerEditCommand;
    private CommandBase? _importCalibrationCommand;
    private CommandBase? _antennaEditCommand;

    public MeasurementInformationViewModel() : base(Header)
    {
    }
    
    public MeasurementNodeViewModel? Measurement
    {
        get { return _node; }
        set
        {
            if (_node == value)
            {
                return;
            }

            // do nothing in case the measurement did not change. No need to update the content.
            if (_node is not null && _node.UniqueName == value?.UniqueName && _node.Header == value?.Header)
            {
                return;
            }

            // The handler is detached from the previous node before the swap, so that node's
            // BackgroundJob changes no longer touch CanEdit.
            if (_node is not null)
            {
                _node.PropertyChanged -= OnNodePropertyChanged;
            }
            
            _node = value;

            if (value is not null)
            {
                _node.PropertyChanged += OnNodePropertyChanged;
            }
            
            // RawData now resolves through the new node. A null node gives a null geometry, and
            // the date and time texts become Unknown.
            var geometry = RawData?.Scanner;
            UpdateScanGeometryProperties(geometry);

            var imuData = RawData?.IMUData;
            // Without IMU data, the coordinates fall back to 0 and the serial number to null,
            // which the getter shows as the localized None text. A missing Alignment alone also
            // gives 0 for each coordinate.
            if (imuData is not null)
            {
                ImuSerialNumber = imuData.ImuSerialNumber;
                InitialLatitude = imuData.Alignment?.Latitude ?? 0;
                InitialLongitude = imuData.Alignment?.Longitude ?? 0;
                InitialHeight = imuData.Alignment?.Height ?? 0;
            }
            else
            {
                ImuSerialNumber = null;
                InitialLatitude = 0;
                InitialLongitude = 0;
                InitialHeight = 0;
            }

            var antenna = RawData?.GnssData?.Antenna;
            if (antenna is not null)
            {
                AntennaHeight = antenna.AntennaHeightOffset;
                AntennaOffset = antenna.PhaseCenterOffset;
                AntennaType = antenna.AntennaType;
            }
            else
            {
                // NaN rather than 0 marks the antenna values as absent. AntennaEditCanExecute also
                // returns false in this case, because there is no antenna object.
                AntennaHeight = Double.NaN;
                AntennaOffset = Double.NaN;
                AntennaType = null;
            }
            
            // These computed flags are announced only after every field is filled. Both edit
            // commands then re-query their CanExecute against the new node.
            OnPropertyChanged(nameof(Measurement));
            OnPropertyChanged(nameof(ShowGnssData));
            OnPropertyChanged(nameof(ShowIMUData));
            OnPropertyChanged(nameof(CanEdit));
            AntennaEditCommand.RaiseCanExecuteChanged();
            TowerEditCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Editing is blocked while the node has a background job. OnNodePropertyChanged re-announces
    /// this value whenever the job changes.
    /// </summary>
    public bool CanEdit => _node?.BackgroundJob is null;

    public ScanGeometry? ScanGeometry
    {
        get => _scanGeometry;
        // There is no equality check, so assigning the same instance after a reload still makes
        // bindings re-read every derived value.
        set
        {
            _scanGeometry = value;
            OnPropertyChanged(nameof(ScanGeometry));
            OnPropertyChanged(nameof(Scanner));
            OnPropertyChanged(nameof(TrolleySerialNumber));
            OnPropertyChanged(nameof(TowerHeight));
            OnPropertyChanged(nameof(TowerOffset));
            OnPropertyChanged(nameof(ScanDevices));
            OnPropertyChanged(nameof(ScanDevicesCalibrationDateString));
            OnPropertyChanged(nameof(ScanDevicesCalibrationAgeString));
            OnPropertyChanged(nameof(LocalizedConfigNames));
        }
    }
    
    /// <summary>
    /// Without a geometry, IncidentLaserFix is reported as the scanner type.
    /// </summary>
    public ScannerType Scanner => _scanGeometry?.ScannerType ?? ScannerType.IncidentLaserFix;

    public string? TrolleySerialNumber => _scanGeometry?.TrolleySerialNo ?? Localizer.Get("MeasurementInformation/Unknown");

    /// <summary>
    /// NaN marks the tower values as unavailable when no geometry is set.
    /// </summary>
    public double TowerHeight => _scanGeometry?.TowerDh ?? Double.NaN;
    public double TowerOffset => _scanGeometry?.TowerDs ?? Double.NaN;

    public IEnumerable<ScanGeometryDevice>? ScanDevices => _scanGeometry?.Devices;

    public string ScanDevicesCalibrationDateString
    {
        get
        {
            // The device with the earliest calibration date decides, so the oldest calibration is
            // shown. Null geometry, an empty device list or an uncalibrated oldest device all give
            // the NotApplicable text. "D" formats the date with the current culture's long date
            // pattern.
            var device = _scanGeometry?.Devices?.MinBy(m => m.ScannerCalibrationDate);
            return device is not { } || !device.IsCalibrated() ? Localizer.Get("Common/NotApplicable") : device.ScannerCalibrationDate.ToString("D");
        }
    }

    public string? ScanDevicesCalibrationAgeString
    {
        get
        {
            // The device is chosen the same way as for the date string. The age is the measurement
            // time minus that calibration date, rounded to whole days. For example, a calibration
            // at noon on day 0 and a measurement at 06:00 on day 10 give 9.75 days, which is shown
            // as "10".
            var device = _scanGeometry?.Devices?.MinBy(m => m.ScannerCalibrationDate);
            if (device is not { } || !device.IsCalibrated())
            {
                return Localizer.Get("Common/NotApplicable");
            }
            
            // A calibrated device with no readable measurement time yields Unknown rather than
            // NotApplicable.
            if (_scanGeometry is null || !_scanGeometry.TryGetMeasurementTime(out var measurementTime))
            {
                return Localizer.Get("MeasurementInformation/Unknown");
            }
            
            var age = measurementTime - device.ScannerCalibrationDate;
            return Math.Round(age.TotalDays).ToString("F0");
        }
    }

    /// <summary>
    /// Devices without a ConfigName are skipped. Each remaining name is localized under the
    /// ScanGeometryConfigName/ key prefix and joined with ", ", so two devices give "A, B". No
    /// geometry gives an empty string.
    /// </summary>
    public string LocalizedConfigNames => _scanGeometry?.Devices.Where(w => w.ConfigName is not null).Aggregate(new StringBuilder(), (sb, g) =>
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                return sb.Append(Localizer.Get("ScanGeometryConfigName/" + g.ConfigName));
            }).ToString() ?? string.Empty;

    /// <summary>
    /// Holds text prepared by UpdateScanGeometryProperties, and notifies only when the text
    /// changes.
    /// </summary>
    public string? MeasurementTime
    {
        get { return _measurementTime; }
        set
        {
            if (_measurementTime != value)
            {
                _measurementTime = value;
                OnPropertyChanged(nameof(MeasurementTime));
            }
        }
    }

    public string? MeasurementDate
    {
        get { return _measurementDate; }
        set
        {
            if (_measurementDate != value)
            {
                _measurementDate = value;
                OnPropertyChanged(nameof(MeasurementDate));
            }
        }
    }

    public double InitialLatitude
    {
        get { return _initialLatitude; }
        set
        {
            _initialLatitude = value;
            OnPropertyChanged(nameof(InitialLatitude));
        }
    }

    public double InitialLongitude
    {
        get { return _initialLongitude; }
        set
        {
            _initialLongitude = value;
            OnPropertyChanged(nameof(InitialLongitude));
        }
    }

    public double InitialHeight
    {
        get { return _initialHeight; }
        set
        {
            _initialHeight = value;
            OnPropertyChanged(nameof(InitialHeight));
        }
    }


    public string? ImuSerialNumber
    {
        // A null serial number is displayed as the localized None text. The setter compares
        // against the raw field, so repeated null assignments raise no further notifications.
        get { return _imuSerialNumber ?? Localizer.Get("MeasurementInformation/None"); }
        set
        {
            if (_imuSerialNumber != value)
            {
                _imuSerialNumber = value;
                OnPropertyChanged(nameof(ImuSerialNumber));
            }
        }
    }


    public double AntennaHeight
    {
        get { return _antennaHeight; }
        set
        {
            _antennaHeight = value;
            OnPropertyChanged(nameof(AntennaHeight));
        }
    }

    public double AntennaOffset
    {
        get { return _antennaOffset; }
        set
        {
            _antennaOffset = value;
            OnPropertyChanged(nameof(AntennaOffset));
        }
    }

    public string? AntennaType
    {
        get { return _antennaType ?? Localizer.Get("MeasurementInformation/None"); }
        set
        {
            if (_antennaType != value)
            {
                _antennaType = value;
                OnPropertyChanged(nameof(AntennaType));
            }
        }
    }

    public CommandBase TowerEditCommand
    {
        // Created once on first access and handed this view model.
        get { return _towerEditCommand ??= new EditTowerCommand(this); }
    }

    public CommandBase ImportCalibrationCommand
    {
        get { return _importCalibrationCommand ??= new DelegateCommand(ImportCalibrationExecute, nameof(ImportCalibrationCommand)); }
    }

    /// <summary>
    /// Both flags are announced only from the Measurement setter, so they reflect RawData as it was
    /// at selection time.
    /// </summary>
    public bool ShowGnssData => RawData is not null && RawData.HasGnssData;
    public bool ShowIMUData => RawData is not null && RawData.HasImuData;


    private void ImportCalibrationExecute(object? parameter)
    {
        // Delegates to the node's own calibration load command. The geometry is then re-read from
        // the node's ScannerViewModel rather than from RawData, and the scanner properties and
        // date and time texts are refreshed from it.
        Measurement?.LoadCalibrationCommand.Execute(parameter);

        var geometry = Measurement?.ScannerViewModel.ScanGeometry;
        UpdateScanGeometryProperties(geometry);
    }

    

    public CommandBase AntennaEditCommand
    {
        get { return _antennaEditCommand ??= new DelegateCommand(AntennaEditExecute, AntennaEditCanExecute, nameof(AntennaEditCommand)); }
    }

    private bool AntennaEditCanExecute(object? parameter)
    {
        return RawData?.GnssData?.Antenna is not null;
    }

    private void AntennaEditExecute(object? parameter)
    {
        // The dialog works on a copy of the current height. Nothing changes unless the dialog
        // returns true and InvalidatePreprocessing agrees.
        var dialog = new GnssEditorView();
        var vm = new GnssEditorViewModel() { AntennHeight = this.AntennaHeight, };
        dialog.DataContext = vm;
        
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // If invalidation is cancelled or blocked, the accepted height is discarded and neither
        // the antenna object nor its file is touched.
        if (!InvalidatePreprocessing())
        {
            return;
        }
        // The null-forgiving chain relies on AntennaEditCanExecute having required an antenna. The
        // height is stored on the antenna object, persisted to the GNSS metadata file, and only
        // then shown.
        RawData!.GnssData!.Antenna!.AntennaHeightOffset = vm.AntennHeight;
        RawData!.GnssData!.WriteMetaData(RawData!.GnssMetaDataFilename!);
        AntennaHeight = vm.AntennHeight;
    }

    /// <summary>
    /// Checks whether existing preprocessing can be invalid by the change in scan geometry and, if so, ask the user to confirm.
    /// Users may cancel, in which case the method returns false.
    /// In case permit is received (or no preprocessing needs to be deleted), the method returns true.
    /// If preprocessing has been deleted, this node is also deleted. All 'this' calls must be somehow else than recursive for this reason.
    /// </summary>
    /// <returns>True when user gave permisseion to delete or nothing to delete, false when user cancelled deletion</returns>
    private bool InvalidatePreprocessing()
    {
        // A standalone node with no sync data has nothing to invalidate. A node with a mother
        // always goes on to the checks, because deletion then acts on the mother.
        if (_node!.MotherNode is null && !_node.HasExistingSyncData)
        {
            return true;
        }

        // Any scan still in use blocks the change. For a standalone node only its own scans are
        // checked; for a child, the scans of every node under the mother are checked. The first
        // scan found is shown to the user.
        var inUse = _node.MotherNode is null ? _node.EnumerateScansInUse().FirstOrDefault() : _node.MotherNode.Nodes.SelectMany(n => n.EnumerateScansInUse()).FirstOrDefault();
        if (inUse is not null)
        {
            DeleteMeasurementCommand.ShowScanInUseDialog(inUse);
            return false;
        }

        if (Dialogs.Show(Localizer.Get("MeasurementInformation/DeleteSynchronization"), Localizer.Get("MeasurementInformation/DeleteSynchronizationHeader"), MessageBoxButton.YesNo, MessageBoxImage.Warning, null) !=
            MessageBoxResult.Yes)
        {
            return false;
        }

        // The header is captured before deletion, because afterwards it is the only way to find
        // the replacement node in the root list.
        string header;
        ProgressDialog progressDialog;
        if (_node.MotherNode is null) //when no mother is available, the measurement can be deleted
        {
            // A standalone measurement is deleted down to DeletionLevel.Synchronized. With a
            // mother, the mother IMU measurement is deleted down to PreProcessedAndSynchronized
            // instead, and the mother's header is remembered.
            progressDialog = new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"),
                new DeleteMeasurementTask(_node, DeletionLevel.Synchronized, true));
            header = _node.Header;
        }
        else
        {
            progressDialog = new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"),
                new DeleteIMUMeasurementTask(_node.MotherNode, DeletionLevel.PreProcessedAndSynchronized));
            header = _node.MotherNode.Header;
        }

        // Runs the deletion task modally, so the code below sees its result.
        progressDialog.ShowDialog();
        if (_node is not null)
        {
            return true;
        }

        // our node-is gone. reselect one that is still there.
        Measurement = ProjectExplorerTool.Instance.MeasurementsRootNode.Nodes.OfType<MeasurementNodeViewModel>().First((n) => n.Header == header);
        return true;
    }

    private void UpdateScanGeometryProperties(ScanGeometry? scanGeo)
    {
        // ScanGeometry is set first so that every derived property refreshes. The long date and
        // time strings then come from the measurement time in current-culture formats. Both fall
        // back to Unknown when there is no geometry or no readable time.
        ScanGeometry = scanGeo;
        
        if (scanGeo is not null)
        {
            if (scanGeo.TryGetMeasurementTime(out var measurementTime))
            {
                MeasurementDate = measurementTime.ToLongDateString();
                MeasurementTime = measurementTime.ToLongTimeString();
            }
            else
            {
                MeasurementDate = Localizer.Get("MeasurementInformation/Unknown");
                MeasurementTime = Localizer.Get("MeasurementInformation/Unknown");
            }
        }
        else
        {
            MeasurementDate = Localizer.Get("MeasurementInformation/Unknown");
            MeasurementTime = Localizer.Get("MeasurementInformation/Unknown");
        }
    }

    internal void WriteGeometryAndUpdate(ScanGeometry geometry)
    {
        // Runs only after the user confirms invalidation, and returns silently if the user cancels
        // or a scan is in use.
        if (!InvalidatePreprocessing())
        {
            return;
        }
        
        // A preprocessed copy of the geometry, if one exists, is rewritten first. If that copy is
        // an .ini file, the method throws NotSupportedException before any geometry is written.
        if (_node!.PreprocessedData?.ScanGeoFilename is not null)
        {
            var info = new FileInfo(_node!.PreprocessedData!.ScanGeoFilename);
            if (info.Extension == ".ini")
            {
                throw new NotSupportedException(info.FullName);
            }
            Brimeto.Rw.IO.IniFiles.Scanners.ScanGeometryWriter.Write(geometry, info.FullName);
            _node.UpdatePreprocessedDataContentStatus();
        }

        var rawDataInfo = new FileInfo(RawData!.ScanGeoFilename);
        var filename = rawDataInfo.FullName;
        // A raw .ini geometry file is not overwritten. The geometry goes to scan.geo in the same
        // directory, after any existing scan.geo there is deleted. Files with other extensions are
        // overwritten in place.
        if (rawDataInfo.Extension == ".ini" && rawDataInfo.Directory is not null)
        {
            filename = Path.Combine(rawDataInfo.Directory.FullName, "scan.geo"); 
            File.Delete(filename);
        }
        Brimeto.Rw.IO.IniFiles.Scanners.ScanGeometryWriter.Write(geometry, filename);

        // The raw data directory is parsed again as a read-back check. Success updates the node's
        // raw content status; failure throws IOException before the panel is refreshed.
        if (rawDataInfo.Directory is not null && ImportedRawData.TryGetRawData(rawDataInfo.Directory.FullName, out var preWrittenData))
        {
            _node.UpdateRawDataContentStatus();
        }
        else
        {
            throw new IOException("Scan geometry has been corrupted");
        }

        // Refreshes the panel from the geometry just written, not from a re-read file.
        UpdateScanGeometryProperties(geometry);
    }

    private void OnNodePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // nameof here yields just "BackgroundJob", so only changes to that node property
        // re-announce CanEdit.
        if (e.PropertyName == nameof(_node.BackgroundJob))
        {
            OnPropertyChanged(nameof(CanEdit));
        }
    }
}
