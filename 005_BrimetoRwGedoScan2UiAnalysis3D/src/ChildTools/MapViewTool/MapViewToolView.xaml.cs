/*
 * Code-behind for the map view that makes its MapViewTool view model re-zoom the plot and reload
 * the image whenever the control is resized.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.MapViewTool
{
    /// <summary>
    /// Interaction logic for MapViewToolView.xaml
    /// </summary>
    public partial class MapViewToolView : UserControl
    {
        public MapViewToolView()
        {
            InitializeComponent();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Does nothing until the DataContext is a MapViewTool.
            if (DataContext is MapViewTool mapViewTool)
            {
                mapViewTool.ZoomPlot(null, sizeChanged: true);
            }
        }
    }
}
