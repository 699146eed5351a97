/*
 * Code-behind for the point-to-point measuring view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Point2PointMeasurement;

/// <summary>
/// Interaction logic for Point2PointMeasurementToolView.xaml
/// </summary>
public partial class Point2PointMeasurementToolView : UserControl
{
    public Point2PointMeasurementToolView()
    {
        InitializeComponent();
    }
}
