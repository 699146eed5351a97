/*
 * The target kinds the registered points tool picks with (plain cloud point, sphere, checker
 * board, plane), one settings mode each, and the mode currently selected. Selecting a mode lets it
 * refresh its values.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.RegisteredPoints.Settings;

public sealed class RegisteredPointSettings : ViewModelBase
{
    private IRegisteredPointsSettingsMode _selectedMode;

    public RegisteredPointSettings()
    {
        RegisteredModes = [new CloudPointMode(), new SphereMode(), new CheckerBoardMode(), new PlaneMode()];
        _selectedMode = RegisteredModes[0];
    }

    public IReadOnlyList<IRegisteredPointsSettingsMode> RegisteredModes { get; }

    public IRegisteredPointsSettingsMode SelectedMode
    {
        get => _selectedMode;
        set
        {
            if (value is null || ReferenceEquals(value, _selectedMode))
            {
                return;
            }

            _selectedMode = value;
            value.OnSelected();
            OnPropertyChanged();
        }
    }
}
