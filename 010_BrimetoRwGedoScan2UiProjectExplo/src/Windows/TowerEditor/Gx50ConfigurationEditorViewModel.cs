/*
 * Lets the user choose a configuration for each of the two devices of a scan geometry and set the
 * tower extension height, then builds a changed copy of the geometry. The constructor maps
 * DeviceId 0 to the top choice and DeviceId 1 to the bottom choice. Each device is offered its own
 * configurations plus any template configurations it lacks. ModifiedGeometry clones the original
 * on every read, puts the selected configurations in as its devices and ensures that every
 * selected and template configuration is listed. The only validation rule is a non-negative
 * height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FluentValidation;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor;

public sealed class Gx50ConfigurationEditorViewModel : ValidatableViewModelBase<Gx50ConfigurationEditorViewModel>
{
    public Gx50ConfigurationEditorViewModel(ScanGeometry geometry)
    {
        _originalGeometry = geometry ?? throw new ArgumentNullException(nameof(geometry));

        var device0 = geometry.Devices.FirstOrDefault(f => f.DeviceId == 0);
        var device1 = geometry.Devices.FirstOrDefault(f => f.DeviceId == 1);
        // The out parameters write straight into the backing fields, so no change notification is
        // raised for the initial selections.
        AvailableTopDevices = GetConfigurationsFor(geometry.Configurations, device0, out _selectedTopDevice);
        AvailableBotDevices = GetConfigurationsFor(geometry.Configurations, device1, out _selectedBotDevice);

        _towerExtensionHeight = geometry.TowerDh;
    }

    private static Gx50ConfigurationViewModel[] GetConfigurationsFor(ScanGeometryDevice[] configurations, ScanGeometryDevice device, out Gx50ConfigurationViewModel selected)
    {
        // A geometry that lacks the device, or has no configurations, gets an empty list and no
        // selection.
        if (configurations == null || device == null)
        {
            selected = null;
            return [];
        }

        var availableConfigurations = configurations
            .Where(w => w.DeviceId == device.DeviceId)
            .Select(s => new Gx50ConfigurationViewModel(s))
            .ToList();

        // Template configurations for the same DeviceId are appended only when their ConfigName is
        // not already offered. For example, own A and B plus template B and C give A, B and C,
        // with B taken from the geometry.
        var defaultConfigurations = ScanGeometry
            .FromTemplate(Brimeto.Rw.Core.Devices.Scanners.ScannerType.Brimeto_GX50)
            .Configurations
            .Where(w => w.DeviceId == device.DeviceId)
            .Where(w => availableConfigurations.All(a => a.Configuration.ConfigName != w.ConfigName))
            .Select(s => new Gx50ConfigurationViewModel(s))
            .ToArray();
        availableConfigurations.AddRange(defaultConfigurations);

        // Stays null when the device's ConfigName matches none of the offered entries.
        selected = availableConfigurations.FirstOrDefault(f => f.Configuration.ConfigName == device.ConfigName);
        return availableConfigurations.ToArray();
    }

    public Gx50ConfigurationViewModel[] AvailableTopDevices { get; }

    private Gx50ConfigurationViewModel _selectedTopDevice;
    private readonly ScanGeometry _originalGeometry;

    public Gx50ConfigurationViewModel SelectedTopDevice
    {
        get => _selectedTopDevice;
        set
        {
            _selectedTopDevice = value;
            OnPropertyChanged(nameof(SelectedTopDevice));
        }
    }

    public Gx50ConfigurationViewModel[] AvailableBotDevices { get; }

    private Gx50ConfigurationViewModel _selectedBotDevice;

    public Gx50ConfigurationViewModel SelectedBotDevice
    {
        get => _selectedBotDevice;
        set
        {
            _selectedBotDevice = value;
            OnPropertyChanged(nameof(SelectedBotDevice));
        }
    }

    private double _towerExtensionHeight;

    public double TowerExtensionHeight
    {
        get => _towerExtensionHeight;
        set
        {
            _towerExtensionHeight = value;
            OnPropertyChanged(nameof(TowerExtensionHeight));
        }
    }

    private ICommand _okCommand;

    /// <summary>
    /// Execution does nothing: the button's Click handler closes the dialog, and this command only
    /// disables OK while errors exist.
    /// </summary>
    public ICommand OkCommand => _okCommand ??= new DelegateCommand(_ => { }, _ => !HasErrors, nameof(OkCommand)).ListenOnValidationErrors(this);

    public ScanGeometry ModifiedGeometry
    {
        get
        {
            var device0 = SelectedTopDevice?.Configuration;
            var device1 = SelectedBotDevice?.Configuration;
            // An unselected device is left out, so Devices can hold zero, one or two entries.
            var devices = new List<ScanGeometryDevice>(2);
            if (device0 != null)
            {
                devices.Add(device0);
            }

            if (device1 != null)
            {
                devices.Add(device1);
            }

            var modifiedGeometry = _originalGeometry.Clone(true);
            modifiedGeometry.Devices = devices.ToArray();
            modifiedGeometry.TowerDh = TowerExtensionHeight;

            // Selected configurations are added first, then template ones; names already listed
            // are skipped.
            AddIfMissing(modifiedGeometry, devices);
            AddIfMissing(modifiedGeometry, ScanGeometry.FromTemplate(Brimeto.Rw.Core.Devices.Scanners.ScannerType.Brimeto_GX50).Configurations);

            return modifiedGeometry;
        }
    }

    private static void AddIfMissing(ScanGeometry scanGeo, IEnumerable<ScanGeometryDevice> configurations)
    {
        // Matching is by ConfigName alone, across all DeviceIds; the array is replaced only when
        // something is missing.
        var missingConfigs = configurations
            .Where(w => scanGeo.Configurations.All(a => a.ConfigName != w.ConfigName))
            .ToArray();
        if (missingConfigs.Length == 0)
        {
            return;
        }

        scanGeo.Configurations = scanGeo.Configurations.Concat(missingConfigs).ToArray();
    }

    protected override IValidator<Gx50ConfigurationEditorViewModel> Validator()
    {
        return new InlineValidator<Gx50ConfigurationEditorViewModel>
        {
            v => v.RuleFor(vm => vm.TowerExtensionHeight).GreaterThanOrEqualTo(0)
        };
    }
}
