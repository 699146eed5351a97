/*
 * Code-behind for the line crop editor; it only loads its markup.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineEdit;

public partial class OverheadLineEditView
{
    public OverheadLineEditView()
    {
        InitializeComponent();
    }
}
