/*
 * Validates GTD tracks with the shared track base rules alone, adding no extra checks.
 */
using FluentValidation;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;

public class CalibrationGtdTrackValidator : CalibrationTrackValidatorBase<CalibrationGtdTrackViewModel>
{
    public CalibrationGtdTrackValidator()
    {
    }
}
