/*
 * FluentValidation rules for the complete-track import settings. The file-exists check runs only
 * when a name is given; an empty name passes here and is refused by OkCanExecute instead. Gauge
 * and cant must each lie strictly between 0 and 10, with gauge below cant: 1.435 and 1.5 pass, but
 * cant 1.4 fails both cross checks. Each custom message attaches only to that cross-field
 * comparison, and minimum distance must exceed 0.10.
 */
using FluentValidation;
using System.IO;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportOfficeCompleteTrack;

public class ImportOfficeCompleteTrackValidator : AbstractValidator<ImportOfficeCompleteTrackViewModel>
{
    public ImportOfficeCompleteTrackValidator()
    {
        When(vm => !string.IsNullOrEmpty(vm.Filename),
            () =>
            {
                RuleFor(vm => vm.Filename).Must(File.Exists)
                .WithMessage("File does not exist.");
            });

        RuleFor(vm=>vm.ReferenceGauge)
            .GreaterThan(0.0)
            .LessThan(10.0)
            .LessThan(vm=>vm.BaseCant)
            .WithMessage("Reference gauge must be less than base cant.");

        RuleFor(vm => vm.BaseCant)
            .GreaterThan(0.0)
            .LessThan(10.0)
            .GreaterThan(vm => vm.ReferenceGauge)
            .WithMessage("Base cant must be greater than reference gauge.");

        RuleFor(vm => vm.MinDistance)
            .GreaterThan(0.10);
    }
}
