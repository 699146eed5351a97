/*
 * Code-behind for the background job warning panel; the constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Metadata
{
    /// <summary>  
    /// Interaction logic for BackgroundJobWarningView.xaml  
    /// </summary>  
    public partial class BackgroundJobWarningView : UserControl
    {
        public BackgroundJobWarningView()
        {
            InitializeComponent();
        }
    }
}
