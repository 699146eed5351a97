/*
 * Shows the selection dialog, and the OK button closes it by setting DialogResult to true.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.RegisteredPointList
{
	/// <summary>
	/// Interaction logic for SelectionSettingsDialog.xaml
	/// </summary>
	public partial class SelectionSettingsDialog
	{
		public SelectionSettingsDialog()
		{
			InitializeComponent();
		}

		private void OkButtonOnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
