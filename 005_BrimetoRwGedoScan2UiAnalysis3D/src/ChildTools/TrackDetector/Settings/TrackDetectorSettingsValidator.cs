/*
 * Checks the track detector settings before they are used. A rail geometry must be chosen, and
 * gauge and base cant must each lie in (0, 10) with gauge below cant. Step size must be positive,
 * and the automation threshold must be a whole percent from 25 to 99.
 */
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Settings;

public class TrackDetectorSettingsValidator : AbstractValidator<TrackDetectorSettingsViewModel>
{
    public TrackDetectorSettingsValidator()
    {
        RuleFor(vm => vm.RailGeometry).NotNull();

        // WithMessage replaces only the message of the rule just before it. The range checks keep
        // their default messages.
        RuleFor(vm => vm.ReferenceGauge)
            .GreaterThan(0)
            .LessThan(10)
            .LessThan(vm => vm.BaseCant)
            .WithMessage("Reference gauge must be less than base cant.");

        RuleFor(vm => vm.BaseCant)
            .GreaterThan(0)
            .LessThan(10)
            .GreaterThan(vm => vm.ReferenceGauge)
            .WithMessage("Base cant must be greater than reference gauge.");

        RuleFor(vm => vm.StepSize).GreaterThan(0);

        // The P0 format of 0.25 depends on the current culture, so the text reads "25%" or "25 %".
        RuleFor(vm => vm.AutomationThresholdPercent)
            .GreaterThanOrEqualTo(25)
            .WithMessage($"Threshold must be {0.25:P0} at least.")
            .LessThan(100)
            .WithMessage("Threshold cannot be 100% or more.");
    }
}
