/*
 * Each imported calibration measurement needs an assigned track and a full set of matching sync
 * points.
 */
using FluentValidation;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Measurements;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;

public class CalibrationMeasurementValidator : AbstractValidator<ImportCalibrationMeasurementViewModel>
{
    public CalibrationMeasurementValidator()
    {
        RuleFor(vm => vm.AssignedTrack).NotNull();
        // The matching count must be positive and equal SyncPointCount: 5 of 5 passes, while 4 of
        // 5 or 0 of 0 fails.
        RuleFor(vm => vm.MatchingSyncPointCount)
            .GreaterThan(0)
            .Must((vm, matchingCount) => matchingCount == vm.SyncPointCount);
    }
}
