/*
 * Hosts the raw data import view model in a window that must have an owner. OK closes the window
 * with a true result. Cancel hands off to the view model's cancel command.
 */
using System;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.RawDataImport
{
	public partial class RawDataImportDialog : Window
	{
		[Obsolete("Designer ctor only")]
		public RawDataImportDialog()
		{
			InitializeComponent();
		}

		public RawDataImportDialog(Window owner)
		{
			ArgumentNullException.ThrowIfNull(owner);

			InitializeComponent();

			this.Owner = owner;
			ViewModel = new RawDataImportViewModel(this);

			DataContext = ViewModel;
		}

		public RawDataImportViewModel ViewModel { get; }

		private void OkButtonOnClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void CancelButtonOnClick(object sender, RoutedEventArgs e)
		{
			// Sets no DialogResult here; closing is left to the cancel command.
			ViewModel?.CancelCommand.Execute(null);
		}
	}
}
