/*
 * Removes one vertex from a polyline together with the middle points on either side of it. Where
 * vertices exist on both sides, a single new middle point is placed halfway between them and
 * linked into the chain. The vertex's slot is then recorded in an undo entry and removed from the
 * polyline's point list before the plot is redrawn.
 */
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class RemovePolyLinePointCommand : CommandBase
    {
        private readonly Profile2DTool _viewModel;

        public RemovePolyLinePointCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
        }

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check((uint)AppModulGedoScan.Profiles);
        }

        protected override void DoExecute(object parameter)
        {
            // The parameter must be the vertex's point annotation; another type makes the cast
            // throw.
            GedoScanOfficePointAnnotation annotation = (GedoScanOfficePointAnnotation)parameter;

            // Found by comparing exact coordinates with the annotation's current position.
            DataPoint visiblePoint = ((PolylineAnnotation)annotation.GedoScanOfficePolyLineAnnotation).Points.FirstOrDefault(p => p.X.Equals(((PointAnnotation)annotation).X) && p.Y.Equals(((PointAnnotation)annotation).Y));

            // Two links back is the vertex before the removed one, because a vertex's direct
            // neighbours are middle points.
            GedoScanOfficePointAnnotation previousMiddlePoint = annotation.PreviousPointAnnotation?.PreviousPointAnnotation;
            GedoScanOfficePointAnnotation nextMiddlePoint = annotation.NextPointAnnotation?.NextPointAnnotation;
            // At the first or last vertex one side is missing, so no replacement middle point is
            // made and only the existing neighbour is removed.
            if (previousMiddlePoint != null && nextMiddlePoint != null)
            {
                // For example, neighbouring vertices at (0,0) and (4,2) give a new middle point at
                // (2,1).
                GedoScanOfficePointAnnotation newPoint = new GedoScanOfficePointAnnotation
                {
                    X = (((PointAnnotation)previousMiddlePoint).X + ((PointAnnotation)nextMiddlePoint).X) / 2,
                    Y = (((PointAnnotation)previousMiddlePoint).Y + ((PointAnnotation)nextMiddlePoint).Y) / 2,
                    Shape = PolyLineConstants.AdditionalPolyLineMiddlePointShape,
                    Fill = PolyLineConstants.AdditionalPolyLineMiddlePointColor,
                    IsMiddlePoint = true,
                    PreviousPointAnnotation = previousMiddlePoint,
                    NextPointAnnotation = nextMiddlePoint,
                    GedoScanOfficePolyLineAnnotation = _viewModel.SelectedPolyLineAnnotation
                };

                previousMiddlePoint.NextPointAnnotation = newPoint;
                nextMiddlePoint.PreviousPointAnnotation = newPoint;
                _viewModel.Plot.Model.Annotations.Add(newPoint);
            }
            else
            {
                if (previousMiddlePoint != null)
                {
                    previousMiddlePoint.NextPointAnnotation = null;
                }

                if (nextMiddlePoint != null)
                {
                    nextMiddlePoint.PreviousPointAnnotation = null;
                }
            }

            if (annotation.PreviousPointAnnotation != null)
            {
                _viewModel.Plot.Model.Annotations.Remove(annotation.PreviousPointAnnotation);
            }

            if (annotation.NextPointAnnotation != null)
            {
                _viewModel.Plot.Model.Annotations.Remove(annotation.NextPointAnnotation);
            }
            
            // Index is read before the point is removed, so the undo entry holds the slot the
            // vertex occupied; both locations are the same because the vertex did not move.
            int index = ((PolylineAnnotation)annotation.GedoScanOfficePolyLineAnnotation).Points.IndexOf(new DataPoint(((PointAnnotation)annotation).X, ((PointAnnotation)annotation).Y));
            _viewModel.UndoPoints.Add(new UndoRedoPoint { IsDelete = true, IsNew = false, Index = index, PolyLineAnnotation = annotation.GedoScanOfficePolyLineAnnotation, CurrentLocation = new DataPoint(((PointAnnotation) annotation).X, ((PointAnnotation)annotation).Y), PreviousLocation = new DataPoint(((PointAnnotation)annotation).X, ((PointAnnotation)annotation).Y) });

            ((PolylineAnnotation)annotation.GedoScanOfficePolyLineAnnotation).Points.Remove(visiblePoint);
            _viewModel.Plot.Model.Annotations.Remove(annotation);

            _viewModel.Plot.RePlot(false);
        }
    }
}
