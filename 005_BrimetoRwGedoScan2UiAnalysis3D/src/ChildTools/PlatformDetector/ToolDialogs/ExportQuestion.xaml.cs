/*
 * Export question dialog that loads its XAML and takes the main window as owner, unless it is that
 * window itself.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ToolDialogs;

public partial class ExportQuestion
{
    public ExportQuestion()
    {
        this.InitializeComponent();
        if (!Application.Current.MainWindow.Equals(this))
            this.Owner = Application.Current.MainWindow;
    }
}
