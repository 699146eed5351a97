/*
 * Reverts the newest entry in the tool's UndoPoints list on a polyline annotation: a moved point
 * returns to its previous location, a deleted point or polyline is restored, and a newly added
 * point is removed. Point-level entries are pushed to RedoPoints with their locations swapped, and
 * the polyline points are refreshed. Whole-polyline entries are instead marked as changed and
 * saved, and the selection is cleared. Entries whose undo-list size is listed in
 * DoubleReUndoIndexes are undone together with the entry before them.
 */
using System.Collections.Generic;
using System.Linq;
using OxyPlot.Annotations;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class UndoCommand : CommandBase
    {
        private readonly Profile2DTool _viewModel;

        public UndoCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;

            // Availability follows the number of undo entries.
            ListenOn(profile2DTool.UndoPoints, col => col.Count);
        }

        public override bool CanExecute(object parameter)
        {
            if (AppArmor.Check(202u) == false) return false;
            
            return _viewModel.UndoPoints.Count > 0;
        }

        protected override void DoExecute(object parameter)
        {
            if (_viewModel.UndoPoints.Count <= 0) return;

            var undoData = _viewModel.UndoPoints[_viewModel.UndoPoints.Count - 1];

            if (undoData.IsDelete == false && undoData.IsNew == false)
            {
                // annotation - Update: Point wurde verschoben                
                ((PolylineAnnotation) undoData.PolyLineAnnotation).Points[undoData.Index] = undoData.PreviousLocation;
            }

            if (undoData.IsDelete)
            {
                if (undoData.IsPolyLine)
                {
                    _viewModel.Plot.Model.Annotations.Add(undoData.PolyLineAnnotation); // annotation - Delete: PolylineAnnotation wurde gelöscht -> neu hinzufügen                    
                    
                }
                else
                {
                   ((PolylineAnnotation) undoData.PolyLineAnnotation).Points.Insert(undoData.Index, undoData.CurrentLocation); // annotation - Delete: Punkt wurde gelöscht -> neu hinzufügen
                }
            }

            if (undoData.IsNew)
            {
                ((PolylineAnnotation) undoData.PolyLineAnnotation).Points.RemoveAt(undoData.Index); // annotation - Neuer Punkt hinzufügen
                
            }

            _viewModel.UndoPoints.Remove(undoData);

            if (!undoData.IsPolyLine)
            {
                // Swapping the two locations lets a redo apply the opposite change; for example, a
                // move recorded as previous A, current B becomes previous B, current A.
                _viewModel.RedoPoints.Add(new UndoRedoPoint
                {
                    IsDelete = undoData.IsDelete,
                    IsNew = undoData.IsNew,
                    Index = undoData.Index,
                    PolyLineAnnotation = undoData.PolyLineAnnotation,
                    CurrentLocation = undoData.PreviousLocation,
                    PreviousLocation = undoData.CurrentLocation
                });

                _viewModel.AddPolyLinePoints();
            }
            else
            {
                _viewModel.ChangedAnnotations.Add(undoData.PolyLineAnnotation);
                _viewModel.SavePolyLines();
                _viewModel.SelectedPolyLineAnnotation = null;
            }

            _viewModel.Plot.RePlot();

           
            // Count + 1 is the list size before this entry was removed; if that size is listed,
            // the command runs again to undo the preceding entry as well, and this repeats for
            // consecutive listed sizes.
            if (_viewModel.DoubleReUndoIndexes.Count > 0 && _viewModel.DoubleReUndoIndexes.Contains(_viewModel.UndoPoints.Count + 1))
            {
                Execute(null);
            }
        }
    }
}
