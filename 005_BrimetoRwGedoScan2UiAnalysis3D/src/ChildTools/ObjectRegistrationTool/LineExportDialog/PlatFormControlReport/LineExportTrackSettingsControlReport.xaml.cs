/*
 * Code-behind for a WPF user control whose only work is building the components declared in its
 * XAML through the generated InitializeComponent call.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog.PlatFormControlReport
{
    /// <summary>
    /// Interaction logic for LineExportTrackSettingsControlReport.xaml
    /// </summary>
    public partial class LineExportTrackSettingsControlReport : UserControl
    {
        public LineExportTrackSettingsControlReport()
        {
            InitializeComponent();
        }
    }
}
