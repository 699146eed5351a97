/*
 * Fills the undo and redo tooltips with the current culture's display text for Ctrl+Z and Ctrl+W
 * (the keys the tool's plot controller binds),
 * replacing the "XXX" placeholder in each tooltip. On every mouse move it reads the DataContext as
 * a Profile2DTool. If that tool asks for a preview line, it draws one from the clicked data point,
 * converted to screen coordinates through the plot model's bottom and left axes, to just short of
 * the cursor. Otherwise it collapses the line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D
{
    /// <summary>
    /// Interaction logic for Profile2DToolView.xaml
    /// </summary>
    public partial class Profile2DToolView : UserControl
    {
        private Profile2DTool? _profile2DTool;

        public Profile2DToolView()
        {
            InitializeComponent();

            //setting tooltip for button btnUndo
            KeyGesture undoKeyGesture = new(Key.Z, ModifierKeys.Control);
            KeyGesture redoKeyGesture = new(Key.W, ModifierKeys.Control);
            String undoKeyDisplayString = undoKeyGesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentUICulture);
            String redoKeyDisplayString = redoKeyGesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentUICulture);
            btnUndo.ToolTip = btnUndo.ToolTip.ToString().Replace("XXX", undoKeyDisplayString);
            btnRedo.ToolTip = btnRedo.ToolTip.ToString().Replace("XXX", redoKeyDisplayString);
            // These two buttons keep their own tooltip text, with the undo shortcut filled in.
            btnUndoAddPolyLine.ToolTip = btnUndoAddPolyLine.ToolTip.ToString().Replace("XXX", undoKeyDisplayString);
            btnUndoAddNearestPoint.ToolTip = btnUndoAddNearestPoint.ToolTip.ToString().Replace("XXX", undoKeyDisplayString);
        }

        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
            _profile2DTool = DataContext as Profile2DTool;
            if (_profile2DTool!.ShowPreviewLine)
            {
                line1.X1 = OxyPlotHelper.TransformDataPointCoordinateToScreenPointCoordinate(
                    _profile2DTool.Plot.Model, _profile2DTool.ClickedPoint.X, OxyPlot.Axes.AxisPosition.Bottom);
                line1.Y1 = OxyPlotHelper.TransformDataPointCoordinateToScreenPointCoordinate(
                    _profile2DTool.Plot.Model, _profile2DTool.ClickedPoint.Y, OxyPlot.Axes.AxisPosition.Left);
                // The cursor position is measured relative to line1, so it matches the line's own
                // coordinate space.
                line1.X2 = e.GetPosition(line1).X;
                line1.Y2 = e.GetPosition(line1).Y;
                var distanceVectorX = line1.X2 - line1.X1;
                var distanceVectorY = line1.Y2 - line1.Y1;
                // MinMagnitude pulls the end back by whichever is smaller: 10 pixels or 10% of the
                // distance. For dx=200 it pulls back 10, for dx=50 it pulls back 5, and for dx=0
                // it pulls back 0.
                line1.X2 -= Math.MinMagnitude(Math.Sign(distanceVectorX)*10, 0.1*distanceVectorX);
                line1.Y2 -= Math.MinMagnitude(Math.Sign(distanceVectorY) * 10, 0.1 * distanceVectorY);

            }
            else
            {
                // Setting all four coordinates to 0 gives a zero-length line, so no preview shows.
                line1.X1 = 0;
                line1.Y1 = 0;
                line1.X2 = 0;
                line1.Y2 = 0;
 
            }
        }
    }
}
