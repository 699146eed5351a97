/*
 * Code-behind for the ortho photo tool view; its constructor only loads the XAML layout.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto;

using System.Windows.Controls;

/// <summary>
/// Interaktionslogik für OrthoPhotoToolView.xaml
/// </summary>
public partial class OrthoPhotoToolView : UserControl
{
    public OrthoPhotoToolView()
    {
        InitializeComponent();
    }
}
