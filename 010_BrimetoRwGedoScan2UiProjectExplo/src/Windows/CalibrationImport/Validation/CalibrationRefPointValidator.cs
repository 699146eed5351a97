/*
 * Checks a reference point view model: prism constant, prism target height and sphere centre
 * height are range-checked only while the point is editable, and distance to track is always
 * capped.
 */
using FluentValidation;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.RefPoints;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation
{
    /// <summary>
    /// Validator for reference point view model.
    /// </summary>
    public class CalibrationRefPointValidator : AbstractValidator<CalibrationRefPointViewModel>
    {
        /// <summary>Initializes a new instance of the <see cref="CalibrationRefPointValidator"/> class.</summary>
        public CalibrationRefPointValidator()
        {
            When(vm => vm.IsEditable, () =>
                RuleFor(vm => vm.PrismConstant).GreaterThanOrEqualTo(-0.04).LessThanOrEqualTo(0.04));

            When(vm => vm.IsEditable, () =>
                RuleFor(vm => vm.PrismTargetHeight).GreaterThanOrEqualTo(0).LessThanOrEqualTo(0.5));

            When(vm => vm.IsEditable, () =>
                RuleFor(vm => vm.SphereCenterHeight).GreaterThanOrEqualTo(0).LessThanOrEqualTo(0.5));

            // This rule has no lower bound and no IsEditable condition, so read-only points with a
            // distance above 20 still fail.
            RuleFor(vm => vm.DistanceToTrack).LessThanOrEqualTo(20);
        }
    }
}
