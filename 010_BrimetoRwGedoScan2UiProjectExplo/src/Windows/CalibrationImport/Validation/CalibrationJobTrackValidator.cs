/*
 * Adds range checks on target height and prism constant to the shared track rules, for job tracks
 * only.
 */
using FluentValidation;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;

public class CalibrationJobTrackValidator : CalibrationTrackValidatorBase<CalibrationJobTrackViewModel>
{
    public CalibrationJobTrackValidator()
    {
        // The lower bound is exclusive: 0.1 fails, while 0.15 and 2.0 pass.
        RuleFor(vm => vm.TargetHeight).GreaterThan(0.1).LessThanOrEqualTo(2.0);
        // Both bounds are inclusive, so -0.04 and 0.04 pass and 0.041 fails.
        RuleFor(vm => vm.PrismConstant).GreaterThanOrEqualTo(-0.04).LessThanOrEqualTo(0.04);
    }
}
