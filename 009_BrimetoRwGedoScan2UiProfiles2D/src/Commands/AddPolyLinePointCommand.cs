/*
 * Turns a selected middle point of a polyline into a real vertex at the clicked position, and
 * places two new middle points around it. The view model's SelectedPoint must be a middle point
 * whose previous and next links point to the vertices it sits between. The command inserts the new
 * vertex into the polyline's point list, rewires the linked chain of point annotations and adds
 * the new annotations to the plot model. It then pushes an undo entry and clears the redo list.
 */
using OxyPlot;
using OxyPlot.Annotations;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class AddPolyLinePointCommand : CommandBase
    {
        private readonly Profile2DTool _viewModel;

        public AddPolyLinePointCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check((uint)AppModulGedoScan.Profiles);
        }

        /// <summary>
        /// Expects the parameter to be the clicked DataPoint; any other type makes the cast throw.
        /// </summary>
        protected override void DoExecute(object parameter)
        {
            DataPoint dataPoint = (DataPoint)parameter;

            // Locates the previous vertex by its exact coordinates; IndexOf gives -1 when no point
            // matches, so the insertion below then lands at position 0.
            int index = ((PolylineAnnotation)_viewModel.SelectedPoint.GedoScanOfficePolyLineAnnotation).Points.IndexOf(new DataPoint(((PointAnnotation)_viewModel.SelectedPoint.PreviousPointAnnotation).X, ((PointAnnotation)_viewModel.SelectedPoint.PreviousPointAnnotation).Y));
            ((PolylineAnnotation)_viewModel.SelectedPoint.GedoScanOfficePolyLineAnnotation).Points.Insert(index + 1, new DataPoint(dataPoint.X, dataPoint.Y));

            ((ShapeAnnotation)_viewModel.SelectedPoint).Fill = PolyLineConstants.AdditionalPolyLinePointColor;
            ((PointAnnotation)_viewModel.SelectedPoint).Shape = PolyLineConstants.AdditionalPolyLinePointShape;
            // From here on the selected annotation counts as a vertex, so the move and remove
            // commands treat it that way.
            _viewModel.SelectedPoint.IsMiddlePoint = false;

            // Sits halfway between the previous vertex and the new position, e.g. a previous
            // vertex at (0,0) and a click at (2,4) give (1,2).
            GedoScanOfficePointAnnotation newLeftPoint = new GedoScanOfficePointAnnotation
            {
                X = (((PointAnnotation)_viewModel.SelectedPoint.PreviousPointAnnotation).X + dataPoint.X) / 2,
                Y = (((PointAnnotation)_viewModel.SelectedPoint.PreviousPointAnnotation).Y + dataPoint.Y) / 2,
                Shape = PolyLineConstants.AdditionalPolyLineMiddlePointShape,
                Fill = PolyLineConstants.AdditionalPolyLineMiddlePointColor,
                IsMiddlePoint = true,
                PreviousPointAnnotation = _viewModel.SelectedPoint.PreviousPointAnnotation,
                NextPointAnnotation = _viewModel.SelectedPoint,
                GedoScanOfficePolyLineAnnotation = _viewModel.SelectedPoint.GedoScanOfficePolyLineAnnotation
            };

            // The chain is relinked only when the previous vertex links forward; otherwise the new
            // point is still added to the plot, but the selected point keeps its old previous
            // link.
            if (_viewModel.SelectedPoint.PreviousPointAnnotation?.NextPointAnnotation != null)
            {
                _viewModel.SelectedPoint.PreviousPointAnnotation.NextPointAnnotation = newLeftPoint;
                _viewModel.SelectedPoint.PreviousPointAnnotation = newLeftPoint;
            }
            _viewModel.Plot.Model.Annotations.Add(newLeftPoint);

            // Built from the still unchanged next link, so it lies halfway between the new
            // position and the next vertex, e.g. (2,4) and (4,2) give (3,3).
            GedoScanOfficePointAnnotation newRightPoint = new GedoScanOfficePointAnnotation
            {
                X = (dataPoint.X + ((PointAnnotation)_viewModel.SelectedPoint.NextPointAnnotation).X) / 2,
                Y = (dataPoint.Y + ((PointAnnotation)_viewModel.SelectedPoint.NextPointAnnotation).Y) / 2,
                Shape = PolyLineConstants.AdditionalPolyLineMiddlePointShape,
                Fill = PolyLineConstants.AdditionalPolyLineMiddlePointColor,
                IsMiddlePoint = true,
                PreviousPointAnnotation = _viewModel.SelectedPoint,
                NextPointAnnotation = _viewModel.SelectedPoint.NextPointAnnotation,
                GedoScanOfficePolyLineAnnotation = _viewModel.SelectedPoint.GedoScanOfficePolyLineAnnotation
            };

            if (_viewModel.SelectedPoint.NextPointAnnotation?.PreviousPointAnnotation != null)
            {
                _viewModel.SelectedPoint.NextPointAnnotation.PreviousPointAnnotation = newRightPoint;
                _viewModel.SelectedPoint.NextPointAnnotation = newRightPoint;
            }
            _viewModel.Plot.Model.Annotations.Add(newRightPoint);

            // A new edit makes the redo history invalid, so it is dropped before the undo entry is
            // pushed.
            _viewModel.RedoPoints.Clear();
            // Recorded before the annotation moves, so PreviousLocation still holds the middle
            // point's old coordinates and CurrentLocation holds the new vertex.
            _viewModel.UndoPoints.Add(new UndoRedoPoint { IsDelete = false, IsNew = true, Index = index + 1, PolyLineAnnotation = _viewModel.SelectedPoint.GedoScanOfficePolyLineAnnotation, CurrentLocation = new DataPoint(dataPoint.X, dataPoint.Y), PreviousLocation = new DataPoint(((PointAnnotation)_viewModel.SelectedPoint).X, ((PointAnnotation)_viewModel.SelectedPoint).Y) });

            ((PointAnnotation)_viewModel.SelectedPoint).X = dataPoint.X;
            ((PointAnnotation)_viewModel.SelectedPoint).Y = dataPoint.Y;
        }
    }
}
