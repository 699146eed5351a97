/*
 * Defines the FluentValidation rules for the report dialog: the address and the issuer must not be
 * empty. The logo path must be non-empty and name an existing file, and this is checked against
 * the disk on every validation run.
 */
using FluentValidation;
using System.IO;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationReport;

/// <summary>
/// Validates a <see cref="CalibrationReportViewModel"/>
/// </summary>
public class CalibrationReportValidator : AbstractValidator<CalibrationReportViewModel>
{
    /// <summary>
    /// Initializes a new <see cref="CalibrationReportValidator"/>
    /// </summary>
    public CalibrationReportValidator()
    {
        RuleFor(vm => vm.Address).NotEmpty();
        RuleFor(vm => vm.Issuer).NotEmpty();
        RuleFor(vm => vm.CustomerLogoFilename).NotEmpty().Must(File.Exists).WithMessage("File not found");
    }
}
