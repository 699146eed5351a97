/*
 * Loads a scan geometry calibration and applies it to one measurement, or to a parent measurement
 * that groups several. The calibration either arrives as the command parameter or is read from a
 * .geo file the user picks. DoExecute runs a fixed chain: it refuses while scans are in use,
 * checks the geometry against the scanner of the raw data, confirms and deletes synchronized data,
 * then applies the calibration and saves the project. Only one of the two node fields is set at a
 * time. Property-change subscriptions on that node keep CanExecute current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using JetBrains.Annotations;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;

public class LoadCalibrationCommand : CommandBase
{
    /// <summary>
    /// Set when the command works on a measurement without a parent; DeleteExistingSyncData also
    /// sets it when it replaces the parent node.
    /// </summary>
    private MeasurementNodeViewModel _measurementNode;
    /// <summary>
    /// Set when the command works on a parent measurement; cleared once its deletion produces a
    /// single measurement node.
    /// </summary>
    private ParentMeasurementNodeViewModel _imuNode;

    public static bool ShowDataDeletionWarningDialog()
    {
        var result = Dialogs.Show(
            Localizer.Get("ScanCalibrationDialog/WarningSyncDataWillBeDeletedMessage"),
            Localizer.Get("ScanCalibrationDialog/WarningSyncDataWillBeDeletedTitle"),
            MessageBoxButton.OKCancel,
            MessageBoxImage.Warning);
        return result == MessageBoxResult.OK;
    }

    #region Construction

    public LoadCalibrationCommand([NotNull] MeasurementNodeViewModel measurementNode)
    {
        ArgumentNullException.ThrowIfNull(measurementNode);
        // A measurement that has a parent is handled through that parent, so the whole group is
        // checked and cleared together.
        if (measurementNode.MotherNode == null)
        {
            _measurementNode = measurementNode;
            RegisterEventHandler(_measurementNode);
        }
        else
        {
            _imuNode = measurementNode.MotherNode;
            RegisterEventHandler(_imuNode);
        }
    }

    public LoadCalibrationCommand([NotNull] ParentMeasurementNodeViewModel imuMeasurementNode)
    {
        _imuNode = imuMeasurementNode ?? throw new ArgumentNullException(nameof(imuMeasurementNode));
        RegisterEventHandler(_imuNode);
    }

    #endregion Construction

    /// <summary>
    /// Reads through whichever node field is set; null when neither node has raw data.
    /// </summary>
    public ImportedRawData RawData => _measurementNode?.RawData ?? _imuNode?.RawData;
    public PreprocessedData PreprocessedData => _measurementNode?.PreprocessedData ?? _imuNode?.PreprocessedData;

    /// <summary>
    /// For a parent, any busy child makes the command busy.
    /// </summary>
    public bool IsBusy => _measurementNode?.BackgroundJob != null || (_imuNode?.HasBusyChildren ?? false);

    /// <summary>
    /// Yields the scans in use from the single node or from every child of the parent; DoExecute
    /// only needs the first one to refuse the run.
    /// </summary>
    public IEnumerable<ScanNodeViewModel> ScansInUse
    {
        get
        {
            if (_measurementNode != null)
                foreach (var scanNodeViewModel in _measurementNode.EnumerateScansInUse())
                    yield return scanNodeViewModel;

            if (_imuNode != null)
                foreach (var scanNodeViewModel in _imuNode.Nodes.SelectMany(s => s.EnumerateScansInUse()))
                    yield return scanNodeViewModel;
        }
    }

    public override bool CanExecute(object parameter)
    {
        return !IsBusy && RawData != null;
    }

    protected override void DoExecute(object parameter)
    {
        var scansInUse = ScansInUse.FirstOrDefault();
        if (scansInUse != null)
        {
            DeleteMeasurementCommand.ShowScanInUseDialog(scansInUse);
            return;
        }

        bool activeDevicesOnly;
        // A geometry passed as parameter is matched device by device via DeviceId, while one read
        // from a file is matched by configuration name when it defines configurations.
        if (parameter is ScanGeometry)
            activeDevicesOnly = true;
        else
        {
            activeDevicesOnly = false;
            if (!Dialogs.OpenFile("Scan Geometry|*.geo", out var filename))
                return;

            parameter = ScanGeometryReader.Read(filename);
        }

        if (GeometryIsIncompatible((ScanGeometry)parameter!, activeDevicesOnly))
        {
            Dialogs.Show(
                Localizer.Get("ScanCalibrationDialog/ErrorGeometryIncompatibleMessage"),
                Localizer.Get("ScanCalibrationDialog/ErrorGeometryIncompatibleTitle"),
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return;
        }

        // For a parent node HasSyncData is always true, so the warning appears on every parent
        // run; cancelling stops before anything is deleted.
        if (HasSyncData() && !ShowDataDeletionWarningDialog())
            return;

        // On success a parent node has been replaced by a single measurement node, so UpdateData
        // only sees _measurementNode.
        if (!DeleteExistingSyncData())
            return;

        UpdateData((ScanGeometry)parameter, activeDevicesOnly);
    }

    private bool GeometryIsIncompatible(ScanGeometry cal, bool activeDevicesOnly)
    {
        var old = RawData?.Scanner;

        // A missing geometry on either side counts as incompatible.
        if (cal == null || old == null)
            return true;

        if (old.TowerPositionOnTrolley != cal.TowerPositionOnTrolley ||
            !old.TowerJointAngle.Equals(cal.TowerJointAngle) ||
            !old.TowerHorizontalRotationAngle.Equals(cal.TowerHorizontalRotationAngle))
            return true;

        return AnyGeometryDeviceIsIncompatible(cal, activeDevicesOnly, old);
    }

    private bool AnyGeometryDeviceIsIncompatible(ScanGeometry cal, bool activeDevicesOnly, ScanGeometry old)
    {
        var calConfigurationsUndefined = cal.Configurations == null || !cal.Configurations.Any();

        foreach (var oldDevice in old.Devices)
        {
            // Example: a file geometry with an empty Configurations list and activeDevicesOnly
            // false still falls back to lookup by DeviceId; with configurations it looks up by
            // ConfigName.
            var calDevice = activeDevicesOnly || calConfigurationsUndefined ?
                                                    cal.Devices.FirstOrDefault(d => d.DeviceId == oldDevice.DeviceId) :
                                                    cal.Configurations?.FirstOrDefault(d => d.ConfigName == oldDevice.ConfigName);

            // Stops at the first incompatible device; a device with no counterpart fails the whole
            // check.
            if (GeometryDeviceIsIncompatible(calDevice, oldDevice))
            {
                Logger.WarnFormat("Incompatible scan geometry device: {0} <-> {1}", oldDevice, calDevice);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// b is the candidate from the calibration, a the device currently recorded.
    /// </summary>
    private static bool GeometryDeviceIsIncompatible(ScanGeometryDevice? b, ScanGeometryDevice a)
    {
        if (b == null || a.ScannerType != b.ScannerType || !b.IsCalibrated())
            return true;

        // Serial numbers are compared only when both are known; a null on either side passes.
        if (a.ScannerSerialNo != null && b.ScannerSerialNo != null && a.ScannerSerialNo != b.ScannerSerialNo)
            return true;

        // The three values must be equal through Equals; any difference rejects the calibration.
        if (!a.ScannerDq.Equals(b.ScannerDq) ||
            !a.ScannerDs.Equals(b.ScannerDs) ||
            !a.ScannerDh.Equals(b.ScannerDh))
            return true;

        return false;
    }

    private bool HasSyncData() =>
        _measurementNode != null && _measurementNode.HasExistingSyncData ||
        _imuNode != null;

    private bool DeleteExistingSyncData()
    {
        if (_measurementNode != null)
        {
            var deleteMeasurementTask = new DeleteMeasurementTask(_measurementNode, DeletionLevel.Synchronized, true);
            new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), deleteMeasurementTask).ShowDialog();

            // The flag still being set means the deletion did not complete, so nothing is
            // overwritten.
            if (_measurementNode.HasExistingSyncData)
                return false;
        }

        if (_imuNode != null)
        {
            var name = _imuNode.Header;

            // Deleting at this level turns the parent into a single measurement node, which is
            // then found among the root nodes by its Header.
            var deleteMeasurementTask = new DeleteIMUMeasurementTask(_imuNode, DeletionLevel.PreProcessedAndSynchronized);
            new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), deleteMeasurementTask).ShowDialog();

            var newMeasurementNode = ProjectExplorerTool.Instance.MeasurementsRootNode.Nodes.OfType<MeasurementNodeViewModel>().FirstOrDefault(n => n.Header == name);
            if (newMeasurementNode == null)
                return false;

            // The handler moves from the old node to the new one so CanExecute updates keep
            // following the node in use.
            RemoveEventHandler(_imuNode);

            _imuNode = null;
            _measurementNode = newMeasurementNode;
            RegisterEventHandler(newMeasurementNode);
        }

        return true;
    }

    private void UpdateData(ScanGeometry calibratedGeo, bool activeDevicesOnly)
    {
        var data = RawData;
        if (data != null)
        {
            UpdateScanGeometry(data, calibratedGeo, activeDevicesOnly, "scan.geo");
            _measurementNode?.UpdateRawDataContentStatus();
        }

        // The preprocessed geometry is rewritten too, so both data sets carry the same
        // calibration.
        if (_measurementNode?.PreprocessedData != null)
        {
            UpdateScanGeometry(PreprocessedData!, calibratedGeo, activeDevicesOnly, "scan.geo");
            _measurementNode.UpdatePreprocessedDataContentStatus();
        }

        GedoScan2Project.Current.Save();
    }

    /// <summary>
    /// Deletes the existing geometry file, then writes the updated scanner under targetFileName in
    /// the same directory, so a differently named old file does not remain.
    /// </summary>
    internal static void UpdateScanGeometry(ScanDataBase data, ScanGeometry calibratedGeo, bool activeDevicesOnly, string targetFileName)
    {
        data.Scanner.ApplyScannerCalibration(calibratedGeo, activeDevicesOnly);
        data.Scanner.ApplyTowerModifications(calibratedGeo, false);

        var file = new FileInfo(data.ScanGeoFilename);
        file.Delete();
        var fullFileName = Path.Combine(file.DirectoryName!, targetFileName);
        ScanGeometryWriter.Write(data.Scanner, fullFileName);
    }

    private void RegisterEventHandler([NotNull] INotifyPropertyChanged vm)
    {
        if (vm != null)
            vm.PropertyChanged += OnNodePropertyChanged;
    }

    private void RemoveEventHandler([NotNull] INotifyPropertyChanged vm)
    {
        if (vm != null)
            vm.PropertyChanged -= OnNodePropertyChanged;
    }

    /// <summary>
    /// Re-evaluates CanExecute only for the properties that IsBusy and RawData read.
    /// </summary>
    private void OnNodePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(MeasurementNodeViewModel.RawData):
            case nameof(MeasurementNodeViewModel.BackgroundJob):
            case nameof(ParentMeasurementNodeViewModel.HasBusyChildren):
                RaiseCanExecuteChanged();
                break;
        }
    }
}
