/*
 * Shows preprocessing settings for imported raw data. OK closes the window with a true result only
 * when the view model reports no validation errors.
 */
using System;
using System.Windows;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing;
using Brimeto.Rw.Core.Devices.IMU.Processing;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Preprocessing
{
	public partial class PreprocessingSettingsDialog
	{
		[Obsolete("CTOR for designer only")]
		public PreprocessingSettingsDialog()
		{
			InitializeComponent();
			
			// Sample data so the designer has something to render.
			DataContext = new DesignPreprocessingSettingsViewModel();
		}

		public PreprocessingSettingsDialog(ImportedRawData rawData, IMUDataProcessor imuPreview, Window? window)
		{
			ArgumentNullException.ThrowIfNull(rawData);
		
			InitializeComponent();

			// Falls back to the application's main window when no owner is given.
			this.Owner = window ?? Application.Current.MainWindow;

			ViewModel = new PreprocessingSettingsViewModel(rawData, imuPreview, false, true);
			DataContext = ViewModel;
		}

		public PreprocessingSettingsViewModel ViewModel { get; }

		private void OkButtonOnClick(object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
				return;

			// Keeps the dialog open while any setting is invalid.
			if (ViewModel.HasErrors)
				return;

			this.DialogResult = true;
		}
	}
}
