/*
 * Requires both the forward and the backward detection distance to be zero or above, and reports
 * the same localized invalid-length message for either.
 */
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection
{
    internal class OverheadLineDetectionValidator : AbstractValidator<OverheadLineDetectionViewModel>
    {
        public OverheadLineDetectionValidator()
        {
            // A distance of exactly 0 is valid: it is what switching a limit off writes, and the
            // detector reads it as no limit.
            RuleFor(vm => vm.DistanceForward)
                    .GreaterThanOrEqualTo(0)
                    .WithMessage(vm => Localizer.Get("OverheadLineTool/InvalidDetectionLength"));

            RuleFor(vm => vm.DistanceBackward)
                .GreaterThanOrEqualTo(0)
                .WithMessage(vm => Localizer.Get("OverheadLineTool/InvalidDetectionLength"));
        }
    }
}
