/*
 * Checks the import settings: reference gauge and base cant must each lie strictly between 0 and
 * 10, and the gauge must be below the base cant. Each custom message attaches only to the
 * cross-field comparison just before it.
 */
using FluentValidation;

// ReSharper disable once CheckNamespace
namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Internal
{
    internal class ImportGenericCsvValidator : AbstractValidator<ImportGenericCsvViewModel>
    {
        public ImportGenericCsvValidator()
        {
            RuleFor(vm => vm.ReferenceGauge)
                .GreaterThan(0)
                .LessThan(10)
                .LessThan(vm => vm.BaseCant)
                .WithMessage("Reference gauge must be less than base cant.");

            RuleFor(vm => vm.BaseCant)
                .GreaterThan(0)
                .LessThan(10)
                .GreaterThan(vm => vm.ReferenceGauge)
                .WithMessage("Base cant must be greater than reference gauge.");
        }
    }
}
