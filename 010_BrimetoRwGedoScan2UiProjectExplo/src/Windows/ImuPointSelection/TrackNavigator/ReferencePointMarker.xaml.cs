/*
 * Shows a group of reference points at one place as an image with a drop-down of their IDs.
 * Picking an ID rebuilds the tooltip for that point and raises SelectedReferencePointChanged, and
 * right-clicking the image raises it again for the current pick. When the first point, the one the
 * caller sorted nearest the track centre, lies left of the track, the drop-down opens upward;
 * otherwise the image and list move down the canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.TrackNavigator;

/// <summary>
/// Interaction logic for ReferencePointMarker.xaml
/// </summary>
public partial class ReferencePointMarker
{
    private readonly bool _isPointOnLeftSide;

    public event EventHandler<DisplayPoint> SelectedReferencePointChanged;

    public ReferencePointMarker(List<DisplayPoint> referencePoints)
    {
        this.InitializeComponent();

        // The first point fills the initial tooltip, so a null or empty list throws.
        if (referencePoints == null || !referencePoints.Any())
        {
            throw new InvalidOperationException("Can't create PointMarker without data");
        }

        IDList.ItemsSource = referencePoints;
        // Setting SelectedIndex to 0 raises SelectionChanged, so SelectedReferencePointChanged
        // also fires for the first point during construction.
        IDList.SelectedIndex = 0;
        ToolTipView.DataContext = new PointMarkerToolTipViewModel(referencePoints.First().PointID, referencePoints.First().Type, referencePoints.First().Code, referencePoints.First().Chainage);
        _isPointOnLeftSide = referencePoints.First().IsPointLeft;

        if (_isPointOnLeftSide)
        {
            return;
        }

        // The image sits 28 units and the list 50 units from the canvas top.
        Canvas.SetTop(Marker, 28);
        Canvas.SetTop(IDList, 50);
    }

    private void IDList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems is null || e.AddedItems.Count == 0)
        {
            return;
        }

        // OfType skips any item that isn't a DisplayPoint. If none is left, default(DisplayPoint)
        // is used, with a null ID and code.
        var displayPoint = e.AddedItems.OfType<DisplayPoint>().FirstOrDefault();

        ToolTipView.DataContext = new PointMarkerToolTipViewModel(displayPoint.PointID, displayPoint.Type, displayPoint.Code, displayPoint.Chainage);

        SelectedReferencePointChanged?.Invoke(sender, displayPoint);
    }

    private void IDList_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (!_isPointOnLeftSide)
        {
            return;
        }

        if (IDList.Template.FindName("PART_Popup", IDList) is Popup popup)
        {
            popup.Placement = PlacementMode.Top;
        }
    }

    private void Marker_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (IDList.SelectedItem is not DisplayPoint displayPoint)
        {
            return;
        }

        SelectedReferencePointChanged?.Invoke(sender, displayPoint);
    }
}
