/*
 * Validates the import screen's view model: GedoProjectDirectory and ScansDirectory must both name
 * existing directories.
 */
using System.IO;
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport
{
    public class RawDataImportValidator : AbstractValidator<RawDataImportViewModel>
    {
        public RawDataImportValidator()
        {
            RuleFor(vm => vm.GedoProjectDirectory).Must(Directory.Exists);
            RuleFor(vm => vm.ScansDirectory).Must(Directory.Exists);
        }
    }
}
