/*
 * Code-behind for the root measurements node view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;

/// <summary>
/// Interaction logic for RootMeasurementsNodeView.xaml
/// </summary>
public partial class RootMeasurementsNodeView : UserControl
{
    public RootMeasurementsNodeView()
    {
        InitializeComponent();
    }
}
