/*
 * Code-behind that only loads the view's XAML markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool;

/// <summary>
/// Interaction logic for ChainageLineToolView.xaml
/// </summary>
public partial class ChainageLineToolView : UserControl
{
    public ChainageLineToolView()
    {
        InitializeComponent();
    }
}
