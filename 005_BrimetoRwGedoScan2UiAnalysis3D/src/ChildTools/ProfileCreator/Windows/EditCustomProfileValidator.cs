/*
 * Rejects a missing chainage or one that lies off the track, and a thickness outside 0.001 to
 * 1000, inclusive; when no track is set, any chainage passes.
 */
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Windows
{
    internal class EditCustomProfileValidator : AbstractValidator<EditCustomProfileViewModel>
    {
        public EditCustomProfileValidator()
        {
            RuleFor(vm => vm.Chainage).Must((vm, station) => vm.Track is null || station.HasValue && vm.Track.Contains(station.Value));

            RuleFor(vm => vm.Thickness).GreaterThanOrEqualTo(0.001).LessThanOrEqualTo(1000);
        }
    }
}
