/*
 * Code-behind for the root images node view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;

/// <summary>
/// Interaction logic for RootImagesNodeView.xaml
/// </summary>
public partial class RootImagesNodeView : UserControl
{
    public RootImagesNodeView()
    {
        InitializeComponent();
    }
}
