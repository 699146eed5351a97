/*
 * Checks the reference-point tab; its errors decide whether OK is enabled in the import dialog.
 */
using System.Linq;
using FluentValidation;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.RefPoints;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;

public class CalibrationRefPointsImportValidator : AbstractValidator<CalibrationRefPointsImportViewModel>
{
    public CalibrationRefPointsImportValidator()
    {
        RuleFor(vm => vm.RefPoints).Must(vm => vm.Count > 0);
        // At least three points must be valid, not just loaded: five loaded points with two valid
        // still fail.
        RuleFor(vm => vm.ValidReferencePoints).Must(vm => vm.Count() >= 3);
    }
}
