/*
 * Validates preprocessing settings with FluentValidation, comparing distances after multiplying
 * both sides by the conversion factor of the current distance display unit, which is read once
 * when the validator is built.
 */
using FluentValidation;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing
{

    public class PreprocessingSettingsValidator : AbstractValidator<PreprocessingSettingsViewModel>
    {
        public PreprocessingSettingsValidator()
        {
            var unitSystem = UnitsManager.DistanceUnitSystem;
            var unitLargeFactor = UnitsManager.GetDisplayStyle(unitSystem, Brimeto.Rw.Core.Units.UnitType.Distance).Unit.ConversionFactor();

            // Both sides carry the same factor, so the thresholds apply to the stored values;
            // OverridePropertyName reports failures on the property instead of on the scaled
            // expression.
            RuleFor(vm=>vm.MinScanPointDistance*unitLargeFactor)
                .GreaterThan(0.001*unitLargeFactor)
                .OverridePropertyName(nameof(PreprocessingSettingsViewModel.MinScanPointDistance));

            RuleFor(vm => vm.MaxScanPointDistance * unitLargeFactor)
                .GreaterThan(vm=> vm.MinScanPointDistance * unitLargeFactor)
                .OverridePropertyName(nameof(PreprocessingSettingsViewModel.MaxScanPointDistance));

            RuleFor(vm => vm.MaxSweepDistance * unitLargeFactor)
                .GreaterThan(0.1 * unitLargeFactor)
                .LessThanOrEqualTo(10 * unitLargeFactor)
                .OverridePropertyName(nameof(PreprocessingSettingsViewModel.MaxSweepDistance));

            // The inter-point check runs only while UseInterPointDistance is true, so a zero value
            // is accepted otherwise.
            When(vm => vm.UseInterPointDistance, () =>
            {
                RuleFor(vm => vm.MinInterPointDistance)
                    .GreaterThan(0);
            });
        }
    }
}
