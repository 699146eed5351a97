/*
 * Re-applies the most recently undone polyline edit. Entries are taken from the end of the view
 * model's RedoPoints list and applied to the polyline's point list according to their IsDelete and
 * IsNew flags. Each entry is pushed onto UndoPoints with its two locations swapped. The point
 * annotations are then rebuilt and the plot redrawn.
 */
using System.Linq;
using OxyPlot.Annotations;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class RedoCommand : CommandBase
    {
        #region Private Fields
        private readonly Profile2DTool _viewModel;
        #endregion

        #region Constructor

        public RedoCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
            // Watching the redo count keeps the button enabled exactly while entries exist.
            ListenOn(profile2DTool.RedoPoints, col => col.Count);
        }
        #endregion

        #region Public Functions

        public override bool CanExecute(object parameter)
        {
            if (!AppArmor.Check((uint)AppModulGedoScan.Profiles))
            {
                return false;
            }

            return _viewModel.RedoPoints.Count > 0;
        }

        protected override void DoExecute(object parameter)
        {
            if (_viewModel.RedoPoints.Count <= 0)
            {
                return;
            }

            UndoRedoPoint onePoint = _viewModel.RedoPoints[_viewModel.RedoPoints.Count - 1];

            // A move, with neither flag set, writes PreviousLocation back into the stored slot.
            if (!onePoint.IsDelete && !onePoint.IsNew)
            {
                ((PolylineAnnotation)onePoint.PolyLineAnnotation).Points[onePoint.Index] = onePoint.PreviousLocation;
            }
            if (onePoint.IsDelete)
            {
                ((PolylineAnnotation)onePoint.PolyLineAnnotation).Points.RemoveAt(onePoint.Index);
            }
            if (onePoint.IsNew)
            {
                ((PolylineAnnotation)onePoint.PolyLineAnnotation).Points.Insert(onePoint.Index, onePoint.PreviousLocation);
            }

            _viewModel.UndoPoints.Add(new UndoRedoPoint { IsDelete = onePoint.IsDelete, IsNew = onePoint.IsNew, Index = onePoint.Index, PolyLineAnnotation = onePoint.PolyLineAnnotation, CurrentLocation = onePoint.PreviousLocation, PreviousLocation = onePoint.CurrentLocation });
            _viewModel.RedoPoints.Remove(onePoint);

            _viewModel.AddPolyLinePoints();
            _viewModel.Plot.RePlot(false);

            // After the removal, the count plus one equals the list's size before this step; if
            // that size is listed, the next entry is redone at once, e.g. with 3 entries and 3
            // listed, Count is 2 here and the entry below follows.
            if (_viewModel.DoubleReUndoIndexes.Count > 0 && _viewModel.DoubleReUndoIndexes.Contains(_viewModel.RedoPoints.Count + 1))
            {
                Execute(null);
            }
        }
        #endregion
    }
}
