/*
 * Dialog for choosing a CSV file and its import settings. It prompts for the file while being
 * constructed and closes with a true result only after the settings pass validation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.Wpf.Core;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks.External;

public partial class ExternalTrackLoaderDialog : Window
{
	[Obsolete("DESIGNER ONLY")]
	public ExternalTrackLoaderDialog()
	{
		InitializeComponent();
	}

	public ExternalTrackLoaderDialog(Window owner, ExternalTrackLoaderViewModel viewModel)
	{
		InitializeComponent();
		base.Owner = owner;
		// Throws before the file prompt when viewModel is null; cancelling the prompt sets an
		// empty name, which the validator rejects because no such file exists.
		base.DataContext = viewModel ?? throw new ArgumentNullException("viewModel");
		string defaultFilename;
		if (Dialogs.OpenFile("CSV File|*.csv", out defaultFilename, null, owner))
		{
			viewModel.CsvFileName = defaultFilename;
		}
		else
		{
			viewModel.CsvFileName = string.Empty;
		}
	}

	private void OkButtonClick(object sender, RoutedEventArgs e)
	{
		if (!(base.DataContext is ExternalTrackLoaderViewModel externalTrackLoaderViewModel))
		{
			return;
		}
		externalTrackLoaderViewModel.ValidateAll();
		// When there are errors the dialog stays open so the user can correct them.
		if (!externalTrackLoaderViewModel.HasErrors)
		{
			base.DialogResult = true;
		}
	}
}
