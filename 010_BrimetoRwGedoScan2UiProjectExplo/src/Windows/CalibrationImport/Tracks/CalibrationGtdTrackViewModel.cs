/*
 * Wraps track data loaded from a GTD track file, storing it through the base view model with its
 * file path and checking it with the GTD track validator.
 */
using FluentValidation;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;
using Brimeto.Rw.IO.GedoRecTrackData;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks
{
    /// <summary>
    /// View model for tracks loaded from GTD lines.
    /// </summary>
    public class CalibrationGtdTrackViewModel : CalibrationTrackViewModel
    {
        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="CalibrationGtdTrackViewModel"/> class.</summary>
        /// <param name="fullPath">The full file system path.</param>
        /// <param name="data">The data.</param>
        public CalibrationGtdTrackViewModel(string fullPath, RecTrackData data)
            : base(fullPath, data)
        {
        }

        #endregion Constructors

        #region Methods

        /// <inheritdoc/>
        protected override IValidator<CalibrationTrackViewModel> Validator()
        {
            // A new validator is created on every call rather than kept in a field.
            return new CalibrationGtdTrackValidator();
        }

        #endregion Methods
    }
}
