/*
 * Code-behind for a user control that only loads its XAML layout, nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks.External;

public partial class ExternalCsvFormatTooltip : UserControl
{
	public ExternalCsvFormatTooltip()
	{
		InitializeComponent();
	}
}
