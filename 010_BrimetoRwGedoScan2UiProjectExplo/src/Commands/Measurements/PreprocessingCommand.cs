/*
 * Prepares a measurement run for processing and queues background jobs for it. DoExecute first
 * asks CheckExistingDataWithUser whether to reuse the node, copy into a new node or stop. If IMU
 * data exists, ValidateOrDisableImuSections builds a preview processor, disabling failing optional
 * sections one at a time until it succeeds. Depending on the command parameter, either the
 * GNSS+IMU dialog or the plain settings dialog collects PreprocessingSettings. Both paths then
 * write pause regions, reload a child node through its mother, check suitability and enqueue jobs.
 * The node's BackgroundJob is set before queuing, and CanExecute stays false while it is non-null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using FluentValidation;
using log4net;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements.Copy;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSSStatistics;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Preprocessing;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;


namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;

public class PreprocessingCommand : CommandBase {
	/// <summary>
	/// Command parameter values; only ContextGnssImu is compared in DoExecute, and any other
	/// parameter leads to the plain settings dialog.
	/// </summary>
	public const string ContextDefault = "";
	public const string ContextImu = "IMU";
	public const string ContextGnssImu = "GNSS+IMU";

	/// <summary>
	/// The node the command acts on; either a free node or a child whose raw data lives on
	/// MotherNode.
	/// </summary>
	private readonly MeasurementNodeViewModel _measurementNode;

	/// <summary>
	/// Subscribes to BackgroundJob and RawData, the two node properties CanExecute reads, besides
	/// the license state.
	/// </summary>
	public PreprocessingCommand(MeasurementNodeViewModel measurementNode) {
		_measurementNode = measurementNode;
		ListenToAppArmorChanges();
		ListenOn(measurementNode, vm => vm.BackgroundJob);
		ListenOn(measurementNode, vm => vm.RawData);
	}

	/// <summary>
	/// Free nodes carry their own raw data; other nodes read it from their mother node.
	/// </summary>
	public ImportedRawData? RawData => _measurementNode.IsFreeNode ? _measurementNode.RawData : _measurementNode.MotherNode.RawData;

	/// <summary>
	/// Requires the license check to pass, no job already running on this node, and raw data to be
	/// present.
	/// </summary>
	public override bool CanExecute(object parameter) =>
		AppArmor.Check(201u) &&
		_measurementNode.BackgroundJob == null &&
		RawData != null;

	protected override void DoExecute(object parameter) {
		// Null means the user cancelled or the copy did not complete; otherwise this is the
		// original node or a newly created copy.
		var preparedNode = CheckExistingDataWithUser(_measurementNode, CommandType.Preprocessing);
		if (preparedNode == null)
			return;

		// RawData is read from the command's own node, even when preparedNode is a new copy.
		var data = RawData!;

		// Stays null without IMU data; the plain dialog then gets no preview.
		IMUDataProcessor? imuPreview = null;
		if (data.HasImuData && data.IMUData is { } imuData)
			imuPreview = ValidateOrDisableImuSections(imuData);

		// The GNSS dialog is used only when IMU and GNSS data both exist and the parameter is
		// ContextGnssImu; imuPreview is not used on that path.
		if (data.HasImuData && data.HasGnssData && parameter as string == ContextGnssImu) {
			ShowGnssPreprocessingDialogAndStart(preparedNode);
			return;
		}

		ShowPreprocessingDialogAndStart(preparedNode, imuPreview);
	}

	private static void ShowGnssPreprocessingDialogAndStart(MeasurementNodeViewModel measurementNode) {
		var rawData = measurementNode.RawData ?? measurementNode.MotherNode?.RawData ?? throw new InvalidOperationException("no raw data found");

		if (rawData.TrolleyData == null)
			throw new InvalidOperationException("no trolley data found");

		var dialog = new GnssPreprocessingDialogView();
		var viewModel = new GnssPreprocessingDialogViewModel(rawData);

		dialog.DataContext = viewModel;

		if (dialog.ShowDialog() != true) {
			rawData.IMUData?.EnableAllSections(); //If the dialog was closed by the escape-key, we need it to enable all imu sections
			return;
		}

		// Persists the pause regions edited in the dialog before the node may be deleted and
		// reloaded below.
		viewModel.Preprocessing.PauseEditor.WritePauseRegions();

		if (measurementNode.MotherNode != null) {
			//As this node instance will be deleted, we reload it before preprocessing
			var currentHeader = measurementNode.MotherNode.Header;
			// Deleting the mother's synchronized data removes this child instance, so a fresh node
			// is found by the mother's header. From here on, measurementNode refers to that
			// reloaded node rather than the child.
			new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), new DeleteIMUMeasurementTask(measurementNode.MotherNode, DeletionLevel.Synchronized)).ShowDialog();
			measurementNode = ProjectExplorerTool.Instance.MeasurementsRootNode.Nodes.FirstOrDefault(n => n.Header == currentHeader) as MeasurementNodeViewModel
			                  ?? throw new InvalidDataException("Unable to find measurement node");

			ProjectExplorerTool.Instance.MeasurementsRootNode.Synchronize();
			GedoScan2Project.Current.Save();
		}

		// Refreshes the content status before CheckForSuitability reads the node's raw data.
		measurementNode.UpdateRawDataContentStatus();

		if (!CheckForSuitability(measurementNode))
			return;

		var settings = new PreprocessingSettings(
			viewModel.Preprocessing.MaxScanPointDistance,
			viewModel.Preprocessing.MinScanPointDistance,
			viewModel.Preprocessing.IgnoreTrolleyComponents,
			viewModel.Preprocessing.FilterInclination,
			viewModel.Preprocessing.ScanPointsPerFile,
			viewModel.Preprocessing.UseInterPointDistance,
			viewModel.Preprocessing.MinInterPointDistance,
			viewModel.Preprocessing.AcceptedPointFilterTags);


		// A full run is needed when nothing is preprocessed yet or the settings differ. For
		// example, a re-run with unchanged dialog values skips straight to integration.
		if (measurementNode.PreprocessedData == null || measurementNode.PreprocessedData.Settings != settings) {
			//Preprocessing has to be done first
			var preprocessingJob = new PreprocessingJob(measurementNode, settings);
			measurementNode.BackgroundJob = preprocessingJob;
			// Integration is a follow-up, so it runs only after preprocessing; it uses the
			// B-spline track with sync points from the GNSS statistics.
			preprocessingJob.FollowUpJob = new ImuDataIntegrationJob(measurementNode, viewModel.GnssStatistics.GetBSplineTrackWithSyncPoints());
			JobQueues.Enqueue(preprocessingJob);
		}
		else {
			//Preprocessing has not to be done, only integrated data is calculated
			var imuDataIntegrationJob = new ImuDataIntegrationJob(measurementNode, viewModel.GnssStatistics.GetBSplineTrackWithSyncPoints());
			measurementNode.BackgroundJob = imuDataIntegrationJob;

			JobQueues.Enqueue(imuDataIntegrationJob);
		}
	}

	/// <summary>
	/// Plain path. Unlike the GNSS path, it checks suitability only when the node's IMU data is
	/// defined, and it clears existing results before queuing.
	/// </summary>
	private static void ShowPreprocessingDialogAndStart(MeasurementNodeViewModel measurementNode, IMUDataProcessor? imuPreview) {
		var rawData = measurementNode.RawData ?? measurementNode.MotherNode?.RawData ?? throw new InvalidOperationException("no raw data found");
		
		
		if (rawData.TrolleyData == null)
			throw new InvalidOperationException("no trolley data found");

		var dialog = new PreprocessingSettingsDialog(rawData, imuPreview, Application.Current.MainWindow!);

		if (dialog.ShowDialog() != true) {
			rawData.IMUData?.EnableAllSections(); //If the dialog was closed by the escape-key, we need it to enable all imu sections
			return;
		}

		dialog.ViewModel.PauseEditor.WritePauseRegions();
			
		if (measurementNode.MotherNode != null) {
			//As this node instance will be deleted, we reload it before preprocessing
			var currentHeader = measurementNode.MotherNode.Header;
			new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), new DeleteIMUMeasurementTask(measurementNode.MotherNode, DeletionLevel.Synchronized)).ShowDialog();
			measurementNode = ProjectExplorerTool.Instance.MeasurementsRootNode.Nodes.FirstOrDefault(n => n.Header == currentHeader) as MeasurementNodeViewModel
			                  ?? throw new InvalidDataException("Unable to find measurement node");

			ProjectExplorerTool.Instance.MeasurementsRootNode.Synchronize();
			GedoScan2Project.Current.Save();
		}

		measurementNode.UpdateRawDataContentStatus();

		var settings = new PreprocessingSettings(
			dialog.ViewModel.MaxScanPointDistance,
			dialog.ViewModel.MinScanPointDistance,
			dialog.ViewModel.IgnoreTrolleyComponents,
			dialog.ViewModel.FilterInclination,
			dialog.ViewModel.ScanPointsPerFile,
			dialog.ViewModel.UseInterPointDistance,
			dialog.ViewModel.MinInterPointDistance,
			dialog.ViewModel.AcceptedPointFilterTags);

		// Only nodes with defined IMU data get the suitability check and an integration follow-up.
		if (measurementNode.RawData?.IMUData != null && measurementNode.RawData.IMUData.IsDefined()) {
			if (!CheckForSuitability(measurementNode))
				return;

			measurementNode.BackgroundJobMessages.Clear();
			// Clears old messages and deletes preprocessed and synchronized results, so the new
			// job does not sit next to stale output.
			new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), new DeleteMeasurementTask(measurementNode, DeletionLevel.PreProcessedAndSynchronized, true)).ShowDialog();

			var preprocessingJob = new PreprocessingJob(measurementNode, settings);
			measurementNode.BackgroundJob = preprocessingJob;
			// No GNSS track is passed here, so integration runs without one.
			preprocessingJob.FollowUpJob = new ImuDataIntegrationJob(measurementNode, null);

			JobQueues.Enqueue(preprocessingJob);
		}
		else {
			measurementNode.BackgroundJobMessages.Clear();
			new ProgressDialog(Localizer.Get("ProjectExplorer/DeletingMeasurement"), new DeleteMeasurementTask(measurementNode, DeletionLevel.PreProcessedAndSynchronized, true)).ShowDialog();

			var preprocessingJob = new PreprocessingJob(measurementNode, settings);
			measurementNode.BackgroundJob = preprocessingJob;

			JobQueues.Enqueue(preprocessingJob);
		}
	}

	/// <summary>
	/// Re-enables every section first, so that sections disabled in an earlier run are tried again.
	/// Each failed preview attempt disables the last optional active section and retries. The loop
	/// ends on success or rethrows once no optional section is left, so it cannot spin forever.
	/// </summary>
	private IMUDataProcessor ValidateOrDisableImuSections(IMUMeasurementMetaData imuData) {
		foreach (var section in imuData.MeasurementSections) {
			section.IsDisabled = false;
		}	    
		
		List<IMUMeasurementSection> errorSections = [];

		while (true) {
			try {
				// Read on every attempt, so each retry uses the current setting.
				var separationDistance = AppSettings.Default.TrackMinDistanceIms;
				var dataProcessor = imuData.CreatePreviewDataProcessor(separationDistance);

				// The warning is shown only after a successful retry; listing the disabled
				// sections tells the user which ones were dropped.
				if (errorSections.Count > 0) {
					var header = Localizer.Get("Common/Warning");
					var message = Localizer.Get("ImsTrajectoryError/Message") + System.Environment.NewLine + String.Join(System.Environment.NewLine, errorSections);
					Dialogs.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				return dataProcessor;
			}
			catch (Exception e) {
				if (imuData.TryGetLastOptionalActiveSection(out var section)) {
					Logger.Warn($"failed to create preview trajectory, disable {section}", e);
					section.IsDisabled = true;
					// Inserting at the front reverses the disabling order; if C and then B are
					// disabled, the warning lists B, C.
					errorSections.Insert(0, section);
				}
				else {
					Logger.Error("failed to create preview trajectory", e);
					throw;
				}
			}
		}
	}


	/// <summary>
	/// Returns the original node to overwrite it, a new node after a completed copy, or null on
	/// cancel. For preprocessing, existing preprocessed data counts as existing data even without
	/// sync data.
	/// </summary>
	internal static MeasurementNodeViewModel? CheckExistingDataWithUser(MeasurementNodeViewModel measurementNode, CommandType commandType) {
		var hasSyncData = commandType != CommandType.Preprocessing || measurementNode.PreprocessedData == null
			? measurementNode.HasExistingSyncData
			: true;
		// && binds tighter than ||, so the mother's children are checked only when this node has
		// no sync data.
		var hasExistingData = hasSyncData || measurementNode.MotherNode != null && measurementNode.MotherNode.Any(m => m.HasExistingSyncData);
		// Free GNSS nodes get a plain OK/Cancel warning instead of the overwrite-or-copy choice.
		var nodeIsGnss = measurementNode.IsFreeNode && (measurementNode.RawData?.HasGnssData ?? false);

		if (hasExistingData && !nodeIsGnss) {
			// The argument tells the dialog whether any of the node's scans are currently in use.
			var result = SyncDataAlreadyExistsDialog.ShowDialog(measurementNode.EnumerateScansInUse().Any());
			if (result == SyncExistsDialogResult.Cancel)
				return null;
			if (result == SyncExistsDialogResult.NewMeasurement) {
				var newNode = SelectNewMeasurementWithUser();
				if (newNode == null)
					return null;
				var task = new CopyDataTask(measurementNode, newNode, commandType);
				// A copy that does not finish aborts the whole command rather than continuing on a
				// half-filled node.
				if (new ProgressDialog(Localizer.Get("CopyFilesDialog/Title"), task).ShowDialog() != true)
					return null;
				return newNode;
			}
		}
		else if (hasExistingData && Dialogs.Show(Localizer.Get("GnssResynchronizationWarning/Message"), Localizer.Get("GnssResynchronizationWarning/Header"), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel) {
			return null;
		}

		return measurementNode;
	}

	/// <summary>
	/// Returns null on cancel or a blank name; the validator is given the existing measurement
	/// names.
	/// </summary>
	private static MeasurementNodeViewModel? SelectNewMeasurementWithUser() {
		var validator = new NameInputValidator(MeasurementsService.GetExistingNames());
		var dialog = new TextInputDialog(Application.Current.MainWindow, "RenameDialog/Title", "RenameDialog/Message", validator);
		if (dialog.ShowDialog() != true)
			return null;
		var name = dialog.Text;
		if (string.IsNullOrWhiteSpace(name))
			return null;
		return MeasurementsService.GetOrAdd(name);
	}

	/// <returns>true if the preprocessing can be executed on this node, otherwise false.</returns>
	internal static bool CheckForSuitability(MeasurementNodeViewModel node) {
		// Checks run in order, and the first failure shows its own error and returns false. All
		// trolley data must be in Sr2 mode. The first trolley data set needs at least two chainage
		// point numbers and sync points combined, and the M-line needs at least two points.
		// Finally, the start and stop points are checked.
		var data = node.RawData.IMUData;
	    if (node.RawData.TrolleyData.Values.Any(static a => a.ScanningMode != ScanningMode.Sr2)) {
	        Dialogs.Show(Localizer.Get("ProjectExplorer/IMUPreprocessingInvalidMode"), Localizer.Get("ProjectExplorer/IMUPreprocessingInvalidModeHeader"), MessageBoxImage.Error);
	        return false;
	    }
	    // Only the first trolley data set's synchronization items are counted; one chainage point
	    // plus one sync point gives 2 and passes.
	    var trolleyData = node.RawData.TrolleyData.Values.First();
		List<ITrolleySynchronizationItem> synchronizationItems = new();
		synchronizationItems.AddRange(trolleyData.SynchronizationItems.OfType<TrolleyChainagePointNumber>());
		synchronizationItems.AddRange(trolleyData.SynchronizationItems.OfType<TrolleySynchronizationPoint>());
		if (synchronizationItems.Count < 2 || data.MLine.Points.Count < 2) {
			Dialogs.Show(Localizer.Get("ProjectExplorer/IMUPreprocessingInvalidPointCount"), Localizer.Get("ProjectExplorer/IMUPreprocessingInvalidPointCountHeader"), MessageBoxImage.Error);
			return false;
		}

		var startStopStatus = ImuSynchronizationUtilities.CheckStartStopPoints(node.RawData);
		// A partially valid status is accepted like a valid one, and a status not listed here
		// throws instead of returning.
		switch (startStopStatus) {
			case ImuSynchronizationUtilities.ImsScanSyncPointStatus.Valid:
			case ImuSynchronizationUtilities.ImsScanSyncPointStatus.ValidPartially:
				return true;
			case ImuSynchronizationUtilities.ImsScanSyncPointStatus.OdometerError:
				Dialogs.Show(Localizer.Get("ProjectExplorer/IMUPreprocessingInvalidOdometer"), Localizer.Get("ProjectExplorer/IMUPreprocessingInvalidOdometerHeader"), MessageBoxImage.Error);
				return false;
			case ImuSynchronizationUtilities.ImsScanSyncPointStatus.PointNameError:
				Dialogs.Show(Localizer.Get("ProjectExplorer/IMUPreprocessingInvalidPointNumber"), Localizer.Get("ProjectExplorer/IMUPreprocessingInvalidPointNumberHeader"), MessageBoxImage.Error);
				return false;
			default:
				throw new NotSupportedException(startStopStatus.ToString());
		}
	}
}
