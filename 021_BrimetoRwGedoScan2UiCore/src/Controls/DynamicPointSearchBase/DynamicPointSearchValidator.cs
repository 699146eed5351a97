/*
 * Marks the search text invalid, with a localized unknown-point message, when the suggestion list
 * exists but is empty, meaning no fix point name contains the typed text.
 */
using System.Linq;
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.DynamicPointSearchBase;

public class DynamicPointSearchValidator : AbstractValidator<DynamicPointSearchViewModelBase>
{
    public DynamicPointSearchValidator()
    {
        RuleFor(vm => vm.SearchText).Must((vm, _) => vm.SuggestedResults is null || vm.SuggestedResults.Any()).WithMessage(vm => Localizer.Get("ImuPointSynchronizationDialog/UnknownPointName"));
    }
}
