/*
 * Code-behind for the smoothness inspector view; it only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.SmoothnessInspector;

public partial class SmoothnessInstectorView : UserControl
{
    public SmoothnessInstectorView()
    {
        InitializeComponent();
    }
}
