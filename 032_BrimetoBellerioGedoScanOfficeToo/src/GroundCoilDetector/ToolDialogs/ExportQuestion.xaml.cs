/*
 * Dialog window that, when created, makes the application's main window its owner unless it is
 * that window itself.
 */
using System.Windows;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ToolDialogs;

public partial class ExportQuestion : Window
{
    public ExportQuestion()
    {
        InitializeComponent();
        if (!Application.Current.MainWindow.Equals(this))
            Owner = Application.Current.MainWindow;
    }
}
