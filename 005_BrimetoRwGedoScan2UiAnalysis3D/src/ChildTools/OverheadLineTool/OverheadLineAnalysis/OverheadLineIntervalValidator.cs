/*
 * Checks the chainage interval and point spacing, giving each failure a localized message. Start
 * must lie in [MinChainage, StopChainage) and stop in (StartChainage, MaxChainage], and the
 * spacing must be above zero. For example, with range 100 to 200, a start of 150 and a stop of 140
 * both fail with the start/stop message.
 */
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis;

internal class OverheadLineIntervalValidator : AbstractValidator<OverheadLineIntervalViewModel>
{
    public OverheadLineIntervalValidator()
    {
        RuleFor(vm => vm.StartChainage)
            .GreaterThanOrEqualTo(vm => vm.MinChainage).WithMessage(vm => Localizer.Get("OverheadLineTool/IntervalOutsideOfTrack"))
            .LessThan(vm => vm.StopChainage).WithMessage(vm => Localizer.Get("OverheadLineTool/IntervalStartStopError"));

        RuleFor(vm => vm.StopChainage)
            .LessThanOrEqualTo(vm => vm.MaxChainage).WithMessage(vm => Localizer.Get("OverheadLineTool/IntervalOutsideOfTrack"))
            .GreaterThan(vm => vm.StartChainage).WithMessage(vm => Localizer.Get("OverheadLineTool/IntervalStartStopError"));

        RuleFor(vm => vm.PointsDistance).GreaterThan(0).WithMessage(vm => Localizer.Get("OverheadLineTool/InvalidDetectionLength"));
    }
}
