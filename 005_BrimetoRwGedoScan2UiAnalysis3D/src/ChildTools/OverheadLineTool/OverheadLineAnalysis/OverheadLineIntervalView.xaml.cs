/*
 * Code-behind for the interval input panel; only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis;

public partial class OverheadLineIntervalView : UserControl
{
    public OverheadLineIntervalView() => InitializeComponent();
}
