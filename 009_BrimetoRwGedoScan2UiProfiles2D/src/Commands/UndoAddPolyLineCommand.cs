/*
 * Removes the last point of the polyline that was just added, one point per call, and disables
 * itself once the line has fewer than two points.
 */
using System;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class UndoAddPolyLineCommand : CommandBase
    {
        private readonly Profile2DTool _viewModel;

        public UndoAddPolyLineCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
            ListenOn(_viewModel, v => v.CanExecuteUndoAddPolyLine);
        }

        public override bool CanExecute(object parameter)
        {
            if (AppArmor.Check(202u) == false) return false;
            
            return _viewModel.CanExecuteUndoAddPolyLine;
        }
        protected override void DoExecute(object parameter)
        {
            // ClickedPoint is set to the second-to-last point, which becomes the end of the line
            // once the last point is removed on the next line.
            _viewModel.ClickedPoint = ((PolylineAnnotation) _viewModel.AddedPolyLine).Points[((PolylineAnnotation) _viewModel.AddedPolyLine).Points.Count-2]; 
            ((PolylineAnnotation) _viewModel.AddedPolyLine).Points.RemoveAt(((PolylineAnnotation) _viewModel.AddedPolyLine).Points.Count - 1);
            _viewModel.Plot.RePlot();

            // Example: a line of three points drops to two and stays undoable; a line of two drops
            // to one and the command is disabled.
            if (((PolylineAnnotation) _viewModel.AddedPolyLine).Points.Count < 2) _viewModel.CanExecuteUndoAddPolyLine = false;
        }
    }
}
