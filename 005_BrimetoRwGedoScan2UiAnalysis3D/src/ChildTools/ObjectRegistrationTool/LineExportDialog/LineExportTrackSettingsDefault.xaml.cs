/*
 * UserControl code-behind that only loads its XAML; its track settings controls are defined in
 * markup and bound to their data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog
{
    /// <summary>
    /// Interaction logic for LineExportTrackSettingsDefault.xaml
    /// </summary>
    public partial class LineExportTrackSettingsDefault : UserControl
    {
        public LineExportTrackSettingsDefault()
        {
            InitializeComponent();
        }
    }
}
