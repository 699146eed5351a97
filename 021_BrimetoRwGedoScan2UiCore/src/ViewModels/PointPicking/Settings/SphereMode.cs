/*
 * Sphere-target mode for picking reference points. It reads and writes its radius and height
 * straight through to the shared AppSettings.Default, so every instance and every reopening of the
 * settings sees the same values. It reports localized field labels and which fields are visible,
 * and it disables the lateral field. OnSelected re-raises change notifications so bound fields
 * pick up values stored while another mode was active. SphereModeValidator checks only the radius.
 */
using System;
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;

/// <summary>
///     Specifies that reference points are chosen from a spherical target. In this case
///     the sphere has a radius of <see cref="OptionsFieldValue" /> in metres and the vertical
///     offset is <see cref="TargetHeightFieldValue" /> in metres.
/// </summary>
public class SphereMode : ValidatableViewModelBase<SphereMode>, IRegisteredPointsSettingsMode
{
    /// <inheritdoc />
    public bool OptionsFieldVisible => true;

    /// <inheritdoc />
    public string OptionsFieldLabel => Localizer.Get("RegisteredPoints/SphereRadius");

    /// <inheritdoc />
    public string TargetHeightFieldLabel => Localizer.Get("RegisteredPoints/SphereHeight");

    /// <inheritdoc />
    public string TargetLateralFieldLabel => Localizer.Get("RegisteredPoints/SphereLateral");

    /// <inheritdoc />
    public bool TargetHeightFieldVisible => true;

    /// <inheritdoc />
    public bool TargetLateralFieldVisible => false;

    /// <inheritdoc />
    public RegisteredPointReferenceType ReferenceType => RegisteredPointReferenceType.Sphere;

    /// <inheritdoc />
    public double OptionsFieldValue
    {
        // There is no backing field, so the getter always returns whatever AppSettings.Default
        // currently holds.
        get => AppSettings.Default.SphereRadius;
        set
        {
            AppSettings.Default.SphereRadius = value;
            // Unlike the height setter, this raises a change notification even when the new value
            // equals the stored one.
            OnPropertyChanged(nameof(OptionsFieldValue));
        }
    }

    /// <inheritdoc />
    public double TargetHeightFieldValue
    {
        get => AppSettings.Default.SphereTargetHeight;
        set
        {
            // Differences of 1e-5 or less count as unchanged. For example, setting 0.100004 over a
            // stored 0.1 neither writes the setting nor raises a notification.
            if (Math.Abs(AppSettings.Default.SphereTargetHeight - value) > 1e-5)
            {
                AppSettings.Default.SphereTargetHeight = value;
                OnPropertyChanged(nameof(TargetHeightFieldValue));
            }
        }
    }

    /// <inheritdoc />
    public double TargetLateralFieldValue
    {
        // Lateral offset has no meaning for a sphere, and TargetLateralFieldVisible is false.
        // Reads give 0.0, and any write throws.
        get => 0.0;
        set => throw new NotSupportedException();
    }

    /// <inheritdoc />
    protected override IValidator<SphereMode> Validator() => new SphereModeValidator();

    /// <summary>
    ///     Called when this point settings mode is selected.
    /// </summary>
    public void OnSelected()
    {
        // Actively update the values in this ViewModel with the latest values stored in the settings.
        OnPropertyChanged(nameof(OptionsFieldValue));
        // No values change here. The notifications only make bindings re-read AppSettings.Default.
        OnPropertyChanged(nameof(TargetHeightFieldValue));
    }
}

/// <summary>
///     Validator for <see cref="SphereMode" />.
/// </summary>
public class SphereModeValidator : AbstractValidator<SphereMode>
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="SphereModeValidator" /> class.
    /// </summary>
    public SphereModeValidator()
    {
        // Only the radius is checked, within 0.01 to 0.8 inclusive. TargetHeightFieldValue has no
        // rule in this validator.
        RuleFor(vm => vm.OptionsFieldValue).GreaterThanOrEqualTo(0.01).LessThanOrEqualTo(0.8);
    }
}
