/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;

public partial class CalibrationTrackView : UserControl
{
	public CalibrationTrackView()
	{
		InitializeComponent();
	}
}
