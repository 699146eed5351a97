/*
 * Rejects a line number that is already the header of an overhead line in the active analysis, and
 * reports the localized invalid-name message.
 */
using System.Linq;
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection
{
    internal class OverheadLineNameValidator : AbstractValidator<OverheadLineDetectionFinished>
    {
        public OverheadLineNameValidator()
        {
            // Contains uses exact string equality, so a name that differs only in case still
            // passes.
            RuleFor(vm => vm.LineNumber).Must((vm, ln) => !vm.ActiveAnalysis.OverheadLines.Select(o => o.Header).Contains(ln))
                .WithMessage(Localizer.Get("OverheadLineTool/InvalidLineName"));
        }
    }
}
