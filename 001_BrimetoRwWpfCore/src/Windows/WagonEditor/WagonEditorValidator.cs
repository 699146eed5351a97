/*
 * Rules of the wagon editor: a length of at least 1, offsets not negative, and values that give a
 * wagon which may follow the previous one.
 */
using FluentValidation;

namespace Brimeto.Rw.Wpf.Core.Windows.WagonEditor
{
    public class WagonEditorValidator : AbstractValidator<WagonEditorViewModel>
    {
        public WagonEditorValidator()
        {
            RuleFor(vm => vm.Length).GreaterThanOrEqualTo(1.0);
            RuleFor(vm => vm.RearOffset).GreaterThanOrEqualTo(0.0);
            RuleFor(vm => vm.FrontOffset).GreaterThanOrEqualTo(0.0);
            RuleFor(vm => vm.RearBogieRearAxleOffset).GreaterThanOrEqualTo(0.0);
            RuleFor(vm => vm.RearBogieFrontAxleOffset).GreaterThanOrEqualTo(0.0);
            RuleFor(vm => vm.FrontBogieRearAxleOffset).GreaterThanOrEqualTo(0.0);
            RuleFor(vm => vm.FrontBogieFrontAxleOffset).GreaterThanOrEqualTo(0.0);
            RuleFor(vm => vm.Wagon)
                .Must((vm, w) => w != null && w.IsValidSuccessorFor(vm.PreviousWagon) && (vm.PreviousWagon == null || vm.PreviousWagon.IsValidPredecessorFor(w)))
                .WithMessage("The wagon cannot follow the previous wagon.");
        }
    }
}
