/*
 * Rejects a proposed cut name that any linked cloud already uses, with a localized duplication
 * message.
 */
using FluentValidation;
using System.Linq;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CuttingTool.NameSelection;

/// <summary>
/// A <see cref="AbstractValidator{SelectNameDialogViewModel}"/> for <see cref="SelectNameDialogViewModel"/>.
/// </summary>
public class SelectNameDialogValidator : AbstractValidator<SelectNameDialogViewModel>
{
    public SelectNameDialogValidator()
    {
        // The comparison is exact and case-sensitive, and an empty name passes here, because
        // NameOkay rejects empty names separately.
        DefaultValidatorOptions.WithMessage<SelectNameDialogViewModel, string>(RuleFor(vm => vm.Name)
                .Must((vm, name) => vm.LinkedClouds.All(c => c.Name != name)),
            Localizer.Get("CuttingTool/CloudDuplicationError"));
    }
}
