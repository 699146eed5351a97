/*
 * Code-behind for the collision test view. When the selected collision changes and one is current,
 * it broadcasts that collision's primary track position on the track message bus.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool;

using System.Windows.Controls;
using Ui.Core.Messaging;

/// <summary>
/// Interaction logic for TrainCollisionTestToolView.xaml
/// </summary>
public partial class TrainCollisionTestToolView : UserControl
{
    public TrainCollisionTestToolView()
    {
        InitializeComponent();
    }

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is TrainCollisionTestTool context && context.CurrentTrainCollision != null)
            TrackMessageBus.RaiseCurrentPositionChanged(this, context.CurrentTrainCollision.PrimaryTrackInfo);
    }
}
