/*
 * Code-behind for the custom point panel; only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis;

public partial class OverheadLineCustomPointView : UserControl
{
    public OverheadLineCustomPointView() => InitializeComponent();
}
