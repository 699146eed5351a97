/*
 * Defines the kinds of reference for registered points and a per-mode settings contract. That
 * contract tells the UI which option and target fields to show, their labels and values, and
 * whether input has errors, and it offers an OnSelected hook.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;

/// <summary>
/// CloudPoint is the first member, so it is the default value of an unset field of this type.
/// </summary>
public enum RegisteredPointReferenceType
{
    CloudPoint,
    Sphere,
    CheckerBoard,
    Plane
}    // RegisteredPointReferenceType

public interface IRegisteredPointsSettingsMode
{
    RegisteredPointReferenceType ReferenceType { get; }

    /// <summary>
    /// true = Field should be visible
    /// </summary>
    bool OptionsFieldVisible { get; }

    /// <summary>
    /// if OptionsFieldVisible is true, shows text to user
    /// </summary>
    string OptionsFieldLabel { get; }

    /// <summary>
    /// if TargetHeightFieldVisible is true, shows text to user
    /// </summary>
    string TargetHeightFieldLabel { get; }

    /// <summary>
    /// if TargetLateralFieldVisible is true, shows text to user
    /// </summary>
    string TargetLateralFieldLabel { get; }

    /// <summary>
    /// if true, OptionsFieldVisible is defined by the target (checkboards)
    /// </summary>
    double OptionsFieldValue { get; set; }

    /// <summary>
    /// true = Field should be visible 
    /// </summary>
    bool TargetHeightFieldVisible { get; }

    /// <summary>
    /// true = Field should be visible 
    /// </summary>
    bool TargetLateralFieldVisible { get; }

    /// <summary>
    /// height of the (user defined) target
    /// </summary>
    double TargetHeightFieldValue { get; set; }

    /// <summary>
    /// Paired with TargetHeightFieldValue, this holds the lateral value entered for the target.
    /// </summary>
    double TargetLateralFieldValue { get; set; }

    bool HasErrors { get; }
    void OnSelected();
}
