/*
 * Code-behind for the overhead line analysis panel; only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis;

public partial class OverheadLineAnalysisView : UserControl
{
    public OverheadLineAnalysisView() => InitializeComponent();
}
