/*
 * Accepts a SphereRadius from 0.03 up to, but not including, 1.0: 0.03 passes, 1.0 fails.
 */
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Calibration;

public class ScanCalibrationValidator : AbstractValidator<ScanCalibrationViewModel>
{
    public ScanCalibrationValidator()
        => RuleFor(vm => vm.SphereRadius).GreaterThanOrEqualTo(0.03).LessThan(1.0);
}
