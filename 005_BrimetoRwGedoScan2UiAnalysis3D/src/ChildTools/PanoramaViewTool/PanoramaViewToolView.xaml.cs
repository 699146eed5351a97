/*
 * Code-behind for a panorama view that passes the viewer's camera changes on to the
 * PanoramaViewTool in its DataContext, and whose corner button sets the viewer's field of view to
 * 100.
 */
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.Wpf.Core.EventArguments;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PanoramaViewTool;

public partial class PanoramaViewToolView : UserControl
{
    public PanoramaViewToolView()
    {
      InitializeComponent();
      viewer.CameraChanged += ViewerOnCameraChanged;
    }

    private void ViewerOnCameraChanged(object? sender, LookingDirectionEventArgs e)
    {
      (DataContext as PanoramaViewTool)?.OnPanoramaViewerCameraChanged(e);
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
      viewer.SetFieldOfView(100);
    }
}
