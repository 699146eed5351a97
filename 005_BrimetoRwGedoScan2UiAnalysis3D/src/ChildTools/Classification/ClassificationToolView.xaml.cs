/*
 * Code-behind that only loads the XAML layout of the classification tool view.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification;

public partial class ClassificationToolView
{
    public ClassificationToolView()
    {
        InitializeComponent();
    }
}
