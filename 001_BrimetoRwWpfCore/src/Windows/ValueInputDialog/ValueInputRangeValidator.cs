/*
 * Rejects a ValueInputViewModel whose Value lies outside min to max, with both bounds inclusive.
 */
using FluentValidation;

namespace Brimeto.Rw.Wpf.Core.Windows.ValueInputDialog;

public class ValueInputRangeValidator : AbstractValidator<ValueInputViewModel>
{
  public ValueInputRangeValidator(double min, double max)
  {
    RuleFor(vm => vm.Value).GreaterThanOrEqualTo(min).LessThanOrEqualTo(max);
  }
}
