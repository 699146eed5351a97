/*
 * Marks the search text as an unknown point name when the suggestion list exists but has no
 * entries. A null suggestion list always passes.
 */
using FluentValidation;
using System.Linq;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel
{
   public class SearchBoxValidator : AbstractValidator<DynamicPointSearchViewModel>
   {
      public SearchBoxValidator()
      {
         base.RuleFor(vm => vm.SearchText)
            .Must((vm, _) =>
            {
               return vm.SuggestedResults == null || vm.SuggestedResults.Any();
            })
            .WithMessage(_ => Localizer.Get("ImuPointSynchronizationDialog/UnknownPointName"));
      }
   }
}
