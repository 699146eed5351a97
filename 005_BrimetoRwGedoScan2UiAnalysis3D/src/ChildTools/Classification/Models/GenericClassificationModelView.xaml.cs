/*
 * Code-behind that only loads the XAML layout of the generic classification model view.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Models;

public partial class GenericClassificationModelView
{
    public GenericClassificationModelView()
    {
        InitializeComponent();
    }
}
