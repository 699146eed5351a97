/*
 * Applies only the rules of the shared track validator base to external tracks; it adds none of
 * its own.
 */
using FluentValidation;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;

public class CalibrationExternalTrackValidator : CalibrationTrackValidatorBase<CalibrationExternalTrackViewModel>
{
    public CalibrationExternalTrackValidator()
    {
    }
}
