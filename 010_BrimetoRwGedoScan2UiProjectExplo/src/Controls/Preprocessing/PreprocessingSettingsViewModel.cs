/*
 * Holds the preprocessing options for one imported raw data set and drives its two preview plots.
 * Most options read and write AppSettings.Default directly, so a change is shared by every
 * instance and kept as a default; only the trolley-component and inclination flags are per
 * instance. The constructor connects the pause editor to the trolley plot, so any trolley data
 * change in the editor redraws the plot. The inclination plot is redrawn from the first trolley
 * data set on load and whenever inclination filtering is toggled. Validation is delegated to
 * PreprocessingSettingsValidator.
 */
using System;
using System.Linq;
using FluentValidation;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.OxyPlots;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing
{
    public class PreprocessingSettingsViewModel : ValidatableViewModelBase<PreprocessingSettingsViewModel>
    {
        /// <summary>
        /// Set only by the constructor; when true, ImuDataAvailable is false even if the raw data
        /// holds IMU data.
        /// </summary>
        private readonly bool _ignoreIMUData;
        private readonly ImportedRawData _rawData;
        /// <summary>
        /// Not stored in AppSettings, so each new instance starts with true.
        /// </summary>
        private bool _ignoreTrolleyComponents = true;
        /// <summary>
        /// Defaults to true, so the first plot on load shows filtered inclination.
        /// </summary>
        private bool _filterInclination = true;

        #region Constructor

        /// <summary>
        ///     Design time constructor
        /// </summary>
        protected PreprocessingSettingsViewModel()
        {
            TrolleyDataPlot = new TrolleyDataPlot();
            ImuTrajectoryPlot = new ImuTrajectoryPlot();
        }

        public PreprocessingSettingsViewModel(ImportedRawData rawData, IMUDataProcessor imuPreview, bool ignoreIMUData = false, bool isEnabled = true)
        {
            TrolleyDataPlot = new TrolleyDataPlot();
            PauseEditor = new PauseEditorViewModel();
            // Subscribed before SetDataSet is called below, so a change raised during that call
            // already reaches the plot.
            PauseEditor.TrolleyDataChanged += (a, b) => { TrolleyDataPlot.UpdatePlot(PauseEditor.CurrentTrolleyData); };
            _ignoreIMUData = ignoreIMUData;
            _rawData = rawData ?? throw new ArgumentNullException("rawData");
            ScannerGeometry = new ScanGeometryViewModel(rawData.Scanner);
            PauseEditor.SetDataSet(_rawData);
            // With no preview processor, or when GNSS data exists, the trajectory plot is created
            // empty; this matches ShowImsTrajectory, which hides it when GNSS data is present.
            if (imuPreview == null || rawData.HasGnssData)
            {
                ImuTrajectoryPlot = new ImuTrajectoryPlot();
            }
            else
            {
                ImuTrajectoryPlot = new ImuTrajectoryPlot(rawData.IMUData, imuPreview);
            }

            IsEnabled = isEnabled;
        }

        #endregion

        #region Properties

        public string Header => _rawData?.Name;

        public ScanGeometryViewModel ScannerGeometry { get; }
        public PauseEditorViewModel PauseEditor { get; }
        /// <summary>
        /// Not refreshed on its own; UpdatePauseEditor raises the change for it.
        /// </summary>
        public bool HasPauses => PauseEditor.PauseRegions.Any();
        public bool ShowImsTrajectory => !_rawData.HasGnssData && _rawData.HasImuData;
        public bool ImuDataAvailable => _rawData.HasImuData && !_ignoreIMUData;
        public bool IsEnabled { get; }

        /// <summary>
        /// Setting either limit raises both names, so a binding on the other limit re-reads it too.
        /// There is no equality check, so every set raises a change.
        /// </summary>
        public double MinScanPointDistance
        {
            get => AppSettings.Default.PreprocessingMinScanPointDistance;
            set
            {
                AppSettings.Default.PreprocessingMinScanPointDistance = value;
                OnPropertyChanged(nameof(MinScanPointDistance));
                OnPropertyChanged(nameof(MaxScanPointDistance));
            }
        }

        public double MaxScanPointDistance
        {
            get => AppSettings.Default.PreprocessingMaxScanPointDistance;
            set
            {
                AppSettings.Default.PreprocessingMaxScanPointDistance = value;
                OnPropertyChanged(nameof(MaxScanPointDistance));
                OnPropertyChanged(nameof(MinScanPointDistance));
            }
        }

        public double MaxSweepDistance
        {
            get => AppSettings.Default.SynchronizationSweepMaxDistance;
            set
            {
                AppSettings.Default.SynchronizationSweepMaxDistance = value;
                OnPropertyChanged(nameof(MaxSweepDistance));
            }
        }

        public bool SweepFull360Degree
        {
            get => AppSettings.Default.SynchronizationSweepFull360Degree;
            set
            {
                AppSettings.Default.SynchronizationSweepFull360Degree = value;
                OnPropertyChanged(nameof(SweepFull360Degree));
            }
        }

        public double MinInterPointDistance
        {
            get => AppSettings.Default.PreprocessingMinInterPointDistance;
            set
            {
                // Raises a change only for a new value, so resetting to 0.0 from
                // UseInterPointDistance is quiet when the value is already 0.0.
                if (!AppSettings.Default.PreprocessingMinInterPointDistance.Equals(value))
                {
                    AppSettings.Default.PreprocessingMinInterPointDistance = value;
                    OnPropertyChanged(nameof(MinInterPointDistance));
                }
            }
        }

        public bool UseInterPointDistance
        {
            get => AppSettings.Default.PreprocessingUseInterPointDistance;
            set
            {
                if (AppSettings.Default.PreprocessingUseInterPointDistance == value)
                {
                    return;
                }

                AppSettings.Default.PreprocessingUseInterPointDistance = value;
                OnPropertyChanged(nameof(UseInterPointDistance));
                // Turning the filter off also resets the distance to 0.0. Turning it back on keeps
                // 0.0 until the user enters a new value.
                if (!value)
                {
                    MinInterPointDistance = 0.0;
                }
            }
        }

        public int ScanPointsPerFile
        {
            get => AppSettings.Default.PreprocessingScanPointsPerFile;
            set
            {
                AppSettings.Default.PreprocessingScanPointsPerFile = value;
                OnPropertyChanged(nameof(ScanPointsPerFile));
            }
        }

        public bool IgnoreTrolleyComponents
        {
            get => _ignoreTrolleyComponents;
            set
            {
                if (_ignoreTrolleyComponents != value)
                {
                    _ignoreTrolleyComponents = value;
                    OnPropertyChanged(nameof(IgnoreTrolleyComponents));
                }
            }
        }

        public bool FilterInclination
        {
            get => _filterInclination;
            set
            {
                if (_filterInclination != value)
                {
                    _filterInclination = value;
                    OnPropertyChanged(nameof(FilterInclination));

                    UpdatePlot();
                }
            }
        }

        /// <summary>
        /// False when the geometry or its scan geometry is null, or when the scanner type is
        /// anything other than ScannerVQX.
        /// </summary>
        public bool SupportsNoiseReductionFilter => ScannerGeometry?.ScanGeometry?.ScannerType == ScannerType.ScannerVQX;

        public bool ApplyNoiseReductionFilter
        {
            // The value is derived from AcceptedPointFilterTags. Null, an empty array or exactly {
            // 0 } reads as on. For example, { 0, 12 } has length 2 and reads as off.
            get
            {
                var value = AcceptedPointFilterTags;
                if (value == null ||
                    value.Length == 0 ||
                    (value.Length == 1 && value[0] == 0))
                {
                    return true;
                }

                return false;
            }
            set
            {
                // if activated => we want to use the default setting
                AcceptedPointFilterTags = value ? null : new byte[] { 0, 12 }; // "clear the filters"
                OnPropertyChanged(nameof(ApplyNoiseReductionFilter));
            }
        }

        /// <summary>
        /// The AppSettings array is the single store behind ApplyNoiseReductionFilter; each setter
        /// raises its own name.
        /// </summary>
        internal byte[] AcceptedPointFilterTags
        {
            get => AppSettings.Default.AcceptedPointFilterTags;
            set
            {
                AppSettings.Default.AcceptedPointFilterTags = value;
                OnPropertyChanged(nameof(AcceptedPointFilterTags));
            }
        }

        public TrolleyDataPlot TrolleyDataPlot { get; }
        public ImuTrajectoryPlot ImuTrajectoryPlot { get; }

        #endregion

        #region Methodes

        /// <summary>
        /// Reloads the raw data into the pause editor and raises HasPauses, because changes to
        /// PauseRegions are not otherwise signalled.
        /// </summary>
        public void UpdatePauseEditor()
        {
            PauseEditor.SetDataSet(_rawData);
            OnPropertyChanged(nameof(HasPauses));
        }

        #endregion

        #region Overrides

        public override void OnLoaded(object sender)
        {
            UpdatePlot();
        }

        #endregion

        #region Private Methodes

        private void UpdatePlot()
        {
            if (_rawData == null)
            {
                return;
            }

            // Only the first trolley data set in the dictionary's enumeration order is plotted.
            // First() requires TrolleyData to have at least one entry.
            var firstData = _rawData.TrolleyData.Values.First();
            if (FilterInclination)
            {
                // When filtering is on, the plot gets the result of CloneAndFilterInclination;
                // otherwise it gets the first data set as stored.
                TrolleyDataPlot.UpdatePlot(firstData.CloneAndFilterInclination());
            }
            else
            {
                TrolleyDataPlot.UpdatePlot(firstData);
            }
        }

        #endregion

        #region Validatable ViewModel impl

        /// <summary>
        /// A new validator instance is returned on each call.
        /// </summary>
        protected override IValidator<PreprocessingSettingsViewModel> Validator()
        {
            return new PreprocessingSettingsValidator();
        }

        #endregion
    }
}
