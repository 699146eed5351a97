/*
 * Modal dialog for naming a cut, owned by the main window, that closes with a true result when OK
 * is clicked.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CuttingTool.NameSelection;

/// <summary>
/// Interaction logic for SelectNameDialog.xaml
/// </summary>
public partial class SelectNameDialog
{
    public SelectNameDialog()
    {
        Owner = Application.Current.MainWindow;
        InitializeComponent();
    }

    private void OkButtonOnClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes a window shown with ShowDialog.
        DialogResult = true;
    }
}
