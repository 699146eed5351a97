/*
 * Moves an existing polyline vertex to a new position and keeps the adjacent middle points
 * centred. The selected point's current coordinates identify its slot in the polyline point list,
 * and that slot is replaced. The two neighbouring middle points are then recomputed from the new
 * position. Finally an undo entry is recorded, the redo history is cleared and the annotation
 * itself is moved.
 */
using OxyPlot;
using OxyPlot.Annotations;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class MovePolyLinePointCommand : CommandBase
    {
        private readonly Profile2DTool _viewModel;

        public MovePolyLinePointCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
        }

        public override bool CanExecute(object parameter)
        {
            if (!AppArmor.Check((uint)AppModulGedoScan.Profiles))
            {
                return false;
            }

            return true;
        }

        protected override void DoExecute(object parameter)
        {
            DataPoint dataPoint = (DataPoint)parameter;

            // The lookup is by exact coordinates, so it must run before the annotation's X and Y
            // are changed at the end.
            int index = ((PolylineAnnotation)_viewModel.SelectedPoint.GedoScanOfficePolyLineAnnotation).Points.IndexOf(new DataPoint(((PointAnnotation)_viewModel.SelectedPoint).X, ((PointAnnotation)_viewModel.SelectedPoint).Y));
            // A point whose coordinates are not in the list leaves everything unchanged.
            if (index < 0)
            {
                return;
            }

            ((PolylineAnnotation)_viewModel.SelectedPoint.GedoScanOfficePolyLineAnnotation).Points.Insert(index, new DataPoint(dataPoint.X, dataPoint.Y));
            ((PolylineAnnotation)_viewModel.SelectedPoint.GedoScanOfficePolyLineAnnotation).Points.RemoveAt(index + 1);

            // The previous middle point is re-centred between the vertex before it and the new
            // position, e.g. a vertex at (0,0) and a new position of (4,2) give (2,1); at the
            // first vertex this check fails and nothing changes.
            if (_viewModel.SelectedPoint.PreviousPointAnnotation?.PreviousPointAnnotation != null)
            {
                ((PointAnnotation)_viewModel.SelectedPoint.PreviousPointAnnotation).X = (((PointAnnotation)_viewModel.SelectedPoint.PreviousPointAnnotation.PreviousPointAnnotation).X + dataPoint.X) / 2;
                ((PointAnnotation)_viewModel.SelectedPoint.PreviousPointAnnotation).Y = (((PointAnnotation)_viewModel.SelectedPoint.PreviousPointAnnotation.PreviousPointAnnotation).Y + dataPoint.Y) / 2;
            }

            if (_viewModel.SelectedPoint.NextPointAnnotation?.NextPointAnnotation != null)
            {
                ((PointAnnotation)_viewModel.SelectedPoint.NextPointAnnotation).X = (((PointAnnotation)_viewModel.SelectedPoint.NextPointAnnotation.NextPointAnnotation).X + dataPoint.X) / 2;
                ((PointAnnotation)_viewModel.SelectedPoint.NextPointAnnotation).Y = (((PointAnnotation)_viewModel.SelectedPoint.NextPointAnnotation.NextPointAnnotation).Y + dataPoint.Y) / 2;
            }

            _viewModel.RedoPoints.Clear();
            // Index is the replaced slot; PreviousLocation is taken before the annotation moves,
            // so it still holds the old position.
            _viewModel.UndoPoints.Add(new UndoRedoPoint { IsDelete = false, IsNew = false, Index = index, PolyLineAnnotation = _viewModel.SelectedPoint.GedoScanOfficePolyLineAnnotation, CurrentLocation = new DataPoint(dataPoint.X, dataPoint.Y), PreviousLocation = new DataPoint(((PointAnnotation)_viewModel.SelectedPoint).X, ((PointAnnotation)_viewModel.SelectedPoint).Y) });

            ((PointAnnotation)_viewModel.SelectedPoint).X = dataPoint.X;
            ((PointAnnotation)_viewModel.SelectedPoint).Y = dataPoint.Y;
        }
    }
}
