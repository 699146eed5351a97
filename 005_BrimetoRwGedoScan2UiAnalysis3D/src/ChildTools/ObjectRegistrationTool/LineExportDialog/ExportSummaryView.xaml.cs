/*
 * Window code-behind that only loads its XAML; the window's content and behavior come from the
 * markup and its data context.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog
{
    /// <summary>
    /// Interaction logic for ExportSummaryView.xaml
    /// </summary>
    public partial class ExportSummaryView : Window
    {
        public ExportSummaryView()
        {
            InitializeComponent();
        }
    }
}
