/*
 * Wires a preprocessing view model and a synchronization view model to the same imported raw data.
 * Synchronization starts from a cleaned copy of the first trolley data entry. After that, every
 * trolley data change in the pause editor is pushed into the synchronization view model, which
 * regenerates its settings and rebuilds its track. OK is enabled only when preprocessing is
 * error-free and the synchronization track is valid. Running it saves the reference track.
 */
using System;
using System.Linq;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.PrepAndSync
{
	public class PrepAndSyncSettingsViewModel
	{
		private CommandBase? _okCommand;

		[Obsolete("CTOR for designer only")]
		public PrepAndSyncSettingsViewModel()
		{
		}

		public PrepAndSyncSettingsViewModel(ImportedRawData rawData)
		{
			ArgumentNullException.ThrowIfNull(rawData);

			var name = rawData.Name;
			var trolleyData = FakePreprocessing(rawData);
			var scannerGeometry = rawData.Scanner;

			PreprocessingSettings = new PreprocessingSettingsViewModel(rawData, null, true, true);
			SynchronizationSettings = new SynchronizationSettingsViewModel(name, trolleyData, scannerGeometry);

			// Keeps synchronization in step with pause edits; the assignment goes through the
			// TrolleyData setter, so settings are regenerated each time.
			PreprocessingSettings.PauseEditor.TrolleyDataChanged += (_, _) => SynchronizationSettings.TrolleyData = PreprocessingSettings.PauseEditor.CurrentTrolleyData;
		}

		/// <summary>
		/// Starts from the first trolley data entry after CloneAndFilterInclination. It then
		/// removes triggers, duplicate synchronization items and reverse-drive measurements before
		/// synchronization sees the data.
		/// </summary>
		private static TrolleyData FakePreprocessing(ImportedRawData rawData)
		{
			TrolleyData trolleyData = rawData.TrolleyData.Values.First().CloneAndFilterInclination();

			trolleyData.RemoveTriggers();
			trolleyData.RemoveDuplicateSynchronizationItems();
			trolleyData.RemoveReverseDriveMeasurements();

			return trolleyData;
		}

		public PreprocessingSettingsViewModel PreprocessingSettings { get; }

		public SynchronizationSettingsViewModel SynchronizationSettings { get; }

		public string? Header => PreprocessingSettings.Header;

		public ScanGeometryViewModel ScannerGeometry => PreprocessingSettings.ScannerGeometry;

		public ScanningMode ScanningMode => SynchronizationSettings.ScanningMode;

		/// <summary>
		/// Re-queried on preprocessing validation changes and on IsValid changes, matching the two
		/// conditions in OkCanExecute.
		/// </summary>
		public CommandBase OkCommand => _okCommand ??= new DelegateCommand(OkExecute, OkCanExecute).ListenOnValidationErrors(PreprocessingSettings).ListenOn(SynchronizationSettings, vm => vm.IsValid);

		private bool OkCanExecute(object? parameter)
		{
			return !PreprocessingSettings.HasErrors && SynchronizationSettings.IsValid;
		}

		private void OkExecute(object? parameter)
		{
			SynchronizationSettings.SaveReferenceTrack();
		}
	}
}
