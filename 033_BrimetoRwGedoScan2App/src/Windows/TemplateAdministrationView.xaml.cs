/*
 * Window for managing annotation templates; after loading its XAML it creates its own
 * TemplateAdministrationViewModel as DataContext.
 */
using Brimeto.Rw.GedoScan2.Core.Analysis3D.Profiles;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Annotations;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.AnnotationTemplates;

namespace Brimeto.Rw.GedoScan2.App.Windows;

public partial class TemplateAdministrationView
{
    public TemplateAdministrationView()
    {
        InitializeComponent();
        DataContext = new TemplateAdministrationViewModel();
    }
}
