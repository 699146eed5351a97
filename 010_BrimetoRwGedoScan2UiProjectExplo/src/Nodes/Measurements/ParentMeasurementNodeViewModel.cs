/*
 * Groups related measurements under one parent node that is expanded from the start. Its raw and
 * preprocessed data are read once, at construction, using the parent's header. Children report job
 * changes through CheckForBusyChildren, which keeps HasBusyChildren current. The IMU, GNSS,
 * preprocessing, calibration and delete commands are created lazily with the parent as target.
 */
using System.Linq;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements
{
    public class ParentMeasurementNodeViewModel : TreeViewNodeViewModel<MeasurementNodeViewModel>, IMeasurement
    {
        #region Fields

        private CommandBase _imuSelectPointsCommand;
        private CommandBase _preprocessCommand;
        private CommandBase _loadCalibrationCommand;
        private CommandBase _deleteSelfCommand;
        private CommandBase _addGnssSynchronizationCommand;
        private CommandBase _directProcessingCommand;
        private CommandBase _addDirectSynchronizationCommand;
        private CommandBase _fixDualScanGeometryCommand;
        private CommandBase _updateGnssCoordinatesCommand;

        #endregion

        #region Constructors

        public ParentMeasurementNodeViewModel(string header) : base(header)
        {
            // Both lookups run once, here, using the parent's header. Both properties are
            // get-only, so they are not refreshed afterwards and stay null if no project is open.
            PreprocessedData = MeasurementNodeViewModel.TryGetPreprocessedData(header);
            RawData = MeasurementNodeViewModel.TryGetRawData(header);
            IsExpanded = true;
        }

        #endregion

        #region Properties

        public PreprocessedData PreprocessedData { get; }

        public ImportedRawData RawData { get; }

        public bool HasImuRawData => RawData?.IMUData is not null;

        public bool HasGnssRawData => RawData?.GnssData is not null;

        /// <summary>
        /// Changed only through CheckForBusyChildren, which also raises the change notification.
        /// </summary>
        public bool HasBusyChildren { get; private set; }

        #region Methods

        internal void CheckForBusyChildren()
        {
            // True as soon as any child has a background job assigned.
            HasBusyChildren = Nodes.FirstOrDefault(n => n.BackgroundJob is not null) is not null;
            OnPropertyChanged(nameof(HasBusyChildren));
        }

        #endregion

        #endregion

        #region IMeasurement

        /// <summary>
        /// Always reports only SynchronizedData, whatever the children hold.
        /// </summary>
        public MeasurementContentStatus ContentStatus => MeasurementContentStatus.SynchronizedData;

        public CommandBase DeleteSelfCommand => _deleteSelfCommand ??= new DeleteImuMeasurementCommand(this);
        public CommandBase ImuPointSelectionCommand => _imuSelectPointsCommand ??= new ImuPointSelectionCommand(this);
        public CommandBase PreprocessingCommand => _preprocessCommand ??= new ImuPreprocessCommand(this);
        /// <summary>
        /// Both commands share one type; the boolean separates plain direct processing (false) from
        /// adding a direct synchronization (true).
        /// </summary>
        public CommandBase ImuDirectProcessingCommand => _directProcessingCommand ??= new ImuDirectProcessingCommand(this, false);
        public CommandBase AddImuDirectProcessingCommand => _addDirectSynchronizationCommand ??= new ImuDirectProcessingCommand(this, true);
        public CommandBase LoadCalibrationCommand => _loadCalibrationCommand ??= new LoadCalibrationCommand(this);
        public CommandBase FixDualScanGeometryCommand => _fixDualScanGeometryCommand ??= new FixDualScanGeometryCommand(this);

        /// <summary>
        /// GNSS commands are offered only here, on the parent, and not on individual measurements.
        /// </summary>
        public CommandBase GnssAddSynchronizationCommand => _addGnssSynchronizationCommand ??= new GnssAddSynchronizationCommand(this);

        public CommandBase UpdateGnssCoordinatesCommand => _updateGnssCoordinatesCommand ??= new UpdateGnssCoordinatesCommand(this);

        #endregion
    }
}
