/*
 * Adds to the inherited non-empty rule a ban on given names, compared ignoring case under the
 * current culture.
 */
using System;
using FluentValidation;

namespace Brimeto.Rw.Wpf.Core.Windows.TextInputDialog
{
    public class NameInputValidator : TextInputValidator
    {
        /// <summary>
        /// Called with a single string, this overload is chosen over the params one, so a blank
        /// name throws instead of being skipped.
        /// </summary>
        public NameInputValidator(string originalName)
        {
            if (string.IsNullOrWhiteSpace(originalName))
                throw new ArgumentException("original name is null or empty", nameof(originalName));

            RuleFor(vm => vm.Text).NotEqual(originalName, StringComparer.CurrentCultureIgnoreCase);
        }
        
        public NameInputValidator(params string[] invalidNames)
        {
            ArgumentNullException.ThrowIfNull(invalidNames, nameof(invalidNames));

            // One NotEqual rule per name; an empty array leaves only the inherited rule.
            foreach(var invalidName in invalidNames)
            {
                RuleFor(vm => vm.Text).NotEqual(invalidName, StringComparer.CurrentCultureIgnoreCase);
            }  
        }
        
    }
}
