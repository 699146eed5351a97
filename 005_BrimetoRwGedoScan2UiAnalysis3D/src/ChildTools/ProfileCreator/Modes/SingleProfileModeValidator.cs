/*
 * Requires a positive half thickness and a station inside the track; when no track is set, the
 * station rule always passes.
 */
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes
{
  /// <summary>
  /// Validates the <see cref="SingleProfileModeViewModel" />.
  /// </summary>
  internal sealed class SingleProfileModeValidator : AbstractValidator<SingleProfileModeViewModel>
  {
    public SingleProfileModeValidator()
    {
      RuleFor(vm => vm.HalfProfileThickness)
        .GreaterThan(0);
      RuleFor(vm => vm.Station)
        .Must((vm, station) => vm.Track?.Contains(station) ?? true);
    }
  }
}
