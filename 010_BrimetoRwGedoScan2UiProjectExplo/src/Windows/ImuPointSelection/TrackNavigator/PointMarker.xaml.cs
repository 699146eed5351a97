/*
 * Builds one track marker control for a point and keeps its ID, type, chainage and internal
 * station for the caller. The point type picks which image is shown: markers and pauses reveal
 * their collapsed images, while the black start/stop dot stays visible.
 */
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.TrackNavigator;

/// <summary>
/// Interaction logic for PointMarker.xaml
/// </summary>
public partial class PointMarker
{
    public PointMarker(MeasurementPointType type, Station chainage, double internalStation, string id, string code)
    {
        InitializeComponent();

        Id = id;
        Type = type;
        Chainage = chainage;
        InternalStation = internalStation;

        switch (type)
        {
            case MeasurementPointType.Marker:
                this.Marker.Visibility = System.Windows.Visibility.Visible;
                break;
            case MeasurementPointType.PauseMarker:
                this.Pause.Visibility = System.Windows.Visibility.Visible;
                break;
            case MeasurementPointType.Start:
            case MeasurementPointType.Stop:
                // Start and stop points show no tooltip, and every other type keeps the one bound
                // below.
                this.Grid.ToolTip = null;
                break;
        }

        ToolTipView.DataContext = new PointMarkerToolTipViewModel(id, type, code, chainage);
    }
    public string Id { get; }

    public MeasurementPointType Type { get; }

    public Station Chainage { get; }

    public double InternalStation { get; }
}
