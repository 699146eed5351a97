/*
 * Range rules for the plane point-picking settings, checked by FluentValidation; the view model
 * being validated is PlaneMode, whose code is not part of this file.
 */
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;

/// <summary>
///     Validator for <see cref="PlaneMode" />.
/// </summary>
internal class PlaneModeValidator : AbstractValidator<PlaneMode>
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="PlaneModeValidator" /> class.
    /// </summary>
    public PlaneModeValidator()
    {
        // The options value must lie between 0.01 and 1.0. Height and lateral offsets may each
        // range from -100 to 100. All bounds are inclusive.
        RuleFor(vm => vm.OptionsFieldValue).GreaterThanOrEqualTo(0.01).LessThanOrEqualTo(1.0);
        RuleFor(vm => vm.TargetHeightFieldValue).GreaterThanOrEqualTo(-100.0).LessThanOrEqualTo(100.0);
        RuleFor(vm => vm.TargetLateralFieldValue).GreaterThanOrEqualTo(-100.0).LessThanOrEqualTo(100.0);
    }
}
