/*
 * Undoes the most recently added nearest-point dimensioning by deleting the last dimensioning
 * annotation from the database and from the plot, one per call. The tool's
 * CountAddedNearestDimensionings and CanExecuteUndoAddNearestPoint are kept in step, so the
 * command turns itself off once the count reaches zero.
 */
using System.Collections.Generic;
using System.Linq;
using OxyPlot.Annotations;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class UndoAddNearestPointCommand : CommandBase
    {
        private readonly Profile2DTool _viewModel;

        public UndoAddNearestPointCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
            ListenOn(_viewModel, v => v.CanExecuteUndoAddNearestPoint);
        }

        public override bool CanExecute(object parameter)
        {
            if (AppArmor.Check(202u) == false) return false;

            return _viewModel.CanExecuteUndoAddNearestPoint;
        }

        protected override void DoExecute(object parameter)
        {
            var annotation = _viewModel.Plot.Model.Annotations.LastOrDefault(a => a is Brimeto.Rw.OxyPlotExtensions.Annotations.GedoScanOfficeDimensioningAnnotation);
            // If no dimensioning annotation is left or the count is already below one, nothing is
            // removed; the count is set to zero and the command is disabled.
            if (annotation == null || _viewModel.CountAddedNearestDimensionings < 1)
            {
                _viewModel.CountAddedNearestDimensionings = 0;
                _viewModel.CanExecuteUndoAddNearestPoint = false;
                return;
            }
            _viewModel.CountAddedNearestDimensionings--;
            // The database entry is removed by its ID before the annotation leaves the plot model.
            ScanOfficeDatabase.RemoveDimensioningAnnotation(((Brimeto.Rw.OxyPlotExtensions.Annotations.GedoScanOfficeDimensioningAnnotation)annotation).DimensioningAnnotationID);
            _viewModel.Plot.Model.Annotations.Remove(annotation);
            _viewModel.Plot.RePlot();
            // Example: a count of 2 drops to 1 and the command stays enabled; the next call drops
            // it to 0 and disables it.
            if (_viewModel.CountAddedNearestDimensionings == 0) _viewModel.CanExecuteUndoAddNearestPoint = false;
        }
    }
}
