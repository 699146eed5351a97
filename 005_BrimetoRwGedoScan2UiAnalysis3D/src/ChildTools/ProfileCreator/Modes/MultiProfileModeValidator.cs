/*
 * Rejects half thicknesses below 0.001 and step sizes below 0.01 for the range mode; values equal
 * to either limit pass.
 */
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes
{
  /// <summary>
  /// Validates the <see cref="MultiProfileModeViewModel" />.
  /// </summary>
  internal sealed class MultiProfileModeValidator : AbstractValidator<MultiProfileModeViewModel>
  {
    public MultiProfileModeValidator()
    {
      RuleFor(vm => vm.HalfProfileThickness)
        .GreaterThanOrEqualTo(0.001);
      RuleFor(vm => vm.StepSize)
        .GreaterThanOrEqualTo(0.01);
    }
  }
}
