/*
 * Code-behind for the empty profiles root view; its constructor only loads the XAML markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <summary>
    /// Interaktionslogik für RootProfiles2DNodeView.xaml
    /// </summary>
    public partial class RootProfiles2DNodeView : UserControl
    {
        public RootProfiles2DNodeView()
        {
            InitializeComponent();
        }
    }
}
