/*
 * The text must not be null, empty or whitespace only.
 */
using FluentValidation;

namespace Brimeto.Rw.Wpf.Core.Windows.TextInputDialog
{
    public class TextInputValidator : AbstractValidator<TextInputViewModel>
    {
        public TextInputValidator()
        {
            RuleFor(vm => vm.Text).NotEmpty();
        }
    }
}
