/*
 * Naming dialog for a cut-off line; the main window owns it, and OK makes ShowDialog return true.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineEdit;

public partial class LineNumberDialogView
{
    public LineNumberDialogView()
    {
        InitializeComponent();
        Owner = Application.Current.MainWindow;
    }

    private void OkButtonOnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
