/*
 * Combines the preprocessing and synchronization settings in one window. For its lifetime, the
 * window registers itself as SynchronizationSettingsDialog.CurrentDialog. OK closes it only when
 * the synchronization track is valid and the preprocessing settings have no errors.
 */
using System;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.PrepAndSync
{
	public partial class PrepAndSyncDialog
	{
		private readonly PrepAndSyncSettingsViewModel? _vm;

		[Obsolete("CTOR for desinger only")]
		public PrepAndSyncDialog()
		{
			InitializeComponent();
		}

		public PrepAndSyncDialog(GedoScan2.IO.Project.FileBasedContent.ImportedRawData rawData)
		{
			InitializeComponent();

			this.Owner = Application.Current.MainWindow;

			// Must come before the view model is built, because the synchronization view model's
			// constructor already generates settings that read CurrentDialog.
			SetCurrentDialog(this);

			var vm = new PrepAndSyncSettingsViewModel(rawData);
			_vm = vm;

			DataContext = vm;
		}

		public Controls.Preprocessing.PreprocessingSettingsViewModel? PreprocessingSettings => _vm?.PreprocessingSettings;

		public SynchronizationSettingsViewModel? SynchronizationSettings => _vm?.SynchronizationSettings;

		private void OkButtonOnClick(object sender, RoutedEventArgs e)
		{
			var syncSettings = SynchronizationSettings;
			// Also rejects a missing view model, as with the designer constructor.
			if (syncSettings is not { IsValid: true })
				return;
			
			var preprocessingSettings = PreprocessingSettings;
			if (preprocessingSettings is not { HasErrors: false })
				return;

			this.DialogResult = true;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			// Clears the static registration so later settings do not pick up a closed window.
			SetCurrentDialog(null);
		}

		private static void SetCurrentDialog(Window? window)
		{
			SynchronizationSettingsDialog.CurrentDialog = window;
		}
	}
}
