/*
 * Defines FluentValidation rules for the view-settings distances, giving each one a lower bound
 * and the palette depth an upper bound as well.
 */
using FluentValidation;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.App.Windows
{
    public class ViewSettingsValidator : AbstractValidator<ViewSettingsViewModel>
    {
        public ViewSettingsValidator()
        {
            // The conversion factors are read once, when the validator is constructed, so later
            // unit changes are not seen by this instance.
            var distanceUnitSystem = UnitsManager.DistanceUnitSystem;
            var unitSmallFactor = UnitsManager.GetDisplayStyle(distanceUnitSystem, UnitType.SmallDistance).Unit
                .ConversionFactor();
            var unitLargeFactor = UnitsManager.GetDisplayStyle(distanceUnitSystem, UnitType.LargeDistance).Unit
                .ConversionFactor();

            // The value and its bound are multiplied by the same factor, and OverridePropertyName
            // attaches the error to the view-model property instead of the computed expression.
            RuleFor(vm => vm.FarPlaneDistance * unitLargeFactor)
                .GreaterThanOrEqualTo(150.0 * unitLargeFactor)
                .OverridePropertyName(nameof(ViewSettingsViewModel.FarPlaneDistance));

            RuleFor(vm => vm.MouseScrollStepSize * unitSmallFactor)
                .GreaterThanOrEqualTo(0.001 * unitSmallFactor)
                .OverridePropertyName(nameof(ViewSettingsViewModel.MouseScrollStepSize));

            RuleFor(vm => vm.SectionViewHalfDepth * unitSmallFactor)
                .GreaterThanOrEqualTo(0.001 * unitSmallFactor)
                .OverridePropertyName(nameof(ViewSettingsViewModel.SectionViewHalfDepth));

            // With a factor of 1, a depth of 6 fails the 5.0 bound and a depth of 0.005 fails the
            // 0.01 bound.
            RuleFor(vm => vm.CollisionColorPaletteDepth * unitSmallFactor)
                .GreaterThanOrEqualTo(0.01 * unitSmallFactor)
                .LessThanOrEqualTo(5.0 * unitSmallFactor)
                .OverridePropertyName(nameof(ViewSettingsViewModel.CollisionColorPaletteDepth));
        }
    }
}
