/*
 * Requires both the forward and the backward detection distance to be above zero, and reports the
 * same localized invalid-length message for either.
 */
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection
{
    internal class OverheadLineDetectionValidator : AbstractValidator<OverheadLineDetectionViewModel>
    {
        public OverheadLineDetectionValidator()
        {
            // The bound is strict, so a distance of exactly 0 is reported as invalid.
            RuleFor(vm => vm.DistanceForward)
                    .GreaterThan(0)
                    .WithMessage(vm => Localizer.Get("OverheadLineTool/InvalidDetectionLength"));

            RuleFor(vm => vm.DistanceBackward)
                .GreaterThan(0)
                .WithMessage(vm => Localizer.Get("OverheadLineTool/InvalidDetectionLength"));
        }
    }
}
