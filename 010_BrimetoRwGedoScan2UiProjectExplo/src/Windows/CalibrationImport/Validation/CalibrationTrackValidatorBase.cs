/*
 * Base validator that caps every calibration track's Length at 15. It also implements the
 * non-generic IValidator of CalibrationTrackViewModel, so a subtype's validator can be used
 * through the base view-model type.
 */
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation
{
    /// <summary>
    /// Validator base for calibration track view models.
    /// </summary>
    public class CalibrationTrackValidatorBase<T> : AbstractValidator<T>, IValidator<CalibrationTrackViewModel> where T : CalibrationTrackViewModel
    {
        /// <summary>Initializes a new instance of the <see cref="CalibrationTrackValidatorBase{T}"/> class.</summary>
        public CalibrationTrackValidatorBase()
        {
            RuleFor(vm => vm.Length).LessThanOrEqualTo(15);
        }

        /// <inheritdoc/>
        public ValidationResult Validate(CalibrationTrackViewModel instance)
        {
            // The cast throws InvalidCastException when the instance is a different
            // CalibrationTrackViewModel subtype than T.
            return base.Validate((T)instance);
        }

        /// <inheritdoc/>
        public Task<ValidationResult> ValidateAsync(CalibrationTrackViewModel instance, CancellationToken cancellation = default)
        {
            return base.ValidateAsync((T)instance, cancellation);
        }
    }
}
