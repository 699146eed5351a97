/*
 * Adds a file name check to the inherited name rules: the text must pass
 * FileUtils.IsValidFilename, otherwise FileUtils.InvalidCharsUserMessage is reported.
 */
using FluentValidation;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.Wpf.Core.Windows.TextInputDialog
{
    public class FilenameInputValidator : NameInputValidator
    {
        public FilenameInputValidator(params string[] invalidFilenames)
            : base(invalidFilenames)
        {
            RuleFor(vm => vm.Text).Must(FileUtils.IsValidFilename).WithMessage(FileUtils.InvalidCharsUserMessage);
        }
        
    }
}
