/*
 * Exposes one job-file line as a calibration track, passing its prism constant and target height
 * straight through to that line. The track data is rebuilt from the line on every read of Data, so
 * edits made through these properties show up in the next Data read.
 */
using System;
using FluentValidation;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;
using Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles;
using Brimeto.Rw.IO.GedoRecTrackData;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks
{
    /// <summary>
    /// ViewModel for Job based calibration track view item.
    /// </summary>
    public class CalibrationJobTrackViewModel : CalibrationTrackViewModel
    {
        #region Properties

        /// <summary>Gets the object associated with this item.</summary>
        public GedoRecLine GedoRecLine { get; }

        /// <summary>Gets or sets the prism constant.</summary>
        public double PrismConstant
        {
            get => GedoRecLine.PrismConstant;
            set
            {
                // Writes into the shared GedoRecLine object, so the change is visible to every
                // holder of that line, then notifies bindings.
                GedoRecLine.PrismConstant = value;
                OnPropertyChanged(nameof(PrismConstant));
            }
        }

        /// <summary>Gets or sets the prism target height.</summary>
        public double TargetHeight
        {
            get => GedoRecLine.TargetHeight;
            set
            {
                GedoRecLine.TargetHeight = value;
                OnPropertyChanged(nameof(TargetHeight));
            }
        }

        /// <summary>
        /// Gets a track data.
        /// </summary>
        public override RecTrackData Data => GedoRecLine.CreateTrackData();

        #endregion Properties

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="CalibrationJobTrackViewModel"/> class.</summary>
        /// <param name="fullPath">The full file system path.</param>
        /// <param name="gedoRecLine">The given GEDO job line.</param>
        public CalibrationJobTrackViewModel(string fullPath, GedoRecLine gedoRecLine)
            : base(fullPath, gedoRecLine?.CreateTrackData())
        {
            // When gedoRecLine is null, the base constructor has already run with null data before
            // this throws ArgumentNullException.
            GedoRecLine = gedoRecLine ?? throw new ArgumentNullException(nameof(gedoRecLine));
        }

        #endregion Constructors

        #region Methods

        /// <inheritdoc/>
        protected override IValidator<CalibrationTrackViewModel> Validator()
        {
            // Validation uses the job track validator, created fresh per call.
            return new CalibrationJobTrackValidator();
        }

        #endregion Methods
    }
}
