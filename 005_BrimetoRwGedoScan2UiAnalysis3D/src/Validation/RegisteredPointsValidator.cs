/*
 * Validates the point number typed into the add registered point form. The rules apply only when
 * the analysis node has a registered point list: the number must not be empty and, after trimming,
 * must differ from every existing point number.
 */
using System.Linq;
using FluentValidation;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.AddRegisteredPointForm;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Validation
{
    internal class RegisteredPointsValidator : AbstractValidator<AddRegisteredPointFormViewModel>
    {
        public RegisteredPointsValidator()
        {
            When(vm => vm.AnalysisNode?.RegisteredPointList != null, () =>
            {
                RuleFor(vm => vm.PointNumber)
                    .NotEmpty()
                    .Must(NotBeInUse)
                    .WithMessage("The value is already in use.");
            });
        }

        private static bool NotBeInUse(AddRegisteredPointFormViewModel vm, string ptNo)
        {
            var possibleExistingPtNoCandidates = vm?.AnalysisNode?.RegisteredPointList?.RegisteredPoints;
            // Only the input is trimmed, so "12 " collides with an existing "12"; a missing list
            // of points counts as no collision.
            return ptNo == null || possibleExistingPtNoCandidates == null || possibleExistingPtNoCandidates.All(a => a.PointNumber != ptNo.Trim());
        }
    }
}
