/*
 * Window for managing export templates; after loading its XAML it creates its own
 * TemplateAdministrationViewModel as DataContext.
 */

namespace Brimeto.Rw.GedoScan2.App.Windows;

public partial class TemplateAdministrationView
{
    public TemplateAdministrationView()
    {
        InitializeComponent();
        DataContext = new TemplateAdministrationViewModel();
    }
}
