/*
 * Deletes a whole polyline, with all its point annotations, from the plot and the database after
 * an optional confirmation. The parameter may be one of the polyline's point annotations or the
 * polyline annotation itself; any other value makes the command return without removing anything.
 * The polyline is removed from the plot model and an undo entry flagged as a polyline deletion is
 * pushed. Edit state is then reset, the record is removed by its ID, and the plot leaves edit mode
 * and redraws.
 */
using System.Linq;
using System.Windows;
using OxyPlot;
using OxyPlot.Annotations;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.CheckBoxDialog;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class RemovePolyLineCommand : CommandBase
    {
        private readonly Profile2DTool _viewModel;

        public RemovePolyLineCommand(Profile2DTool profile2DTool)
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
            // The question is skipped once the user has ticked the check box in an earlier run.
            if (!AppSettings.Default.DontShowPolyLineDeleteQuestion)
            {
                string title = Localizer.Get("Profile2D/DeletePolyLineQuestion/Header");
                string text = Localizer.Get("Profile2D/DeletePolyLineQuestion/Message");
                string checkBoxText = Localizer.Get("Common/DontShowAgain");
                CheckBoxDialog dlg = new CheckBoxDialog(title, text, checkBoxText) { Owner = Application.Current.MainWindow};
                dlg.ShowDialog();

                // A closed or cancelled dialog gives null or false, and both end the command with
                // nothing removed.
                if (!dlg.DialogResult.GetValueOrDefault())
                {
                    return;
                }

                // The setting changes only for a confirmed deletion, so ticking the box and then
                // cancelling keeps the question.
                if (dlg.IsCheckBoxChecked.GetValueOrDefault())
                {
                    AppSettings.Default.DontShowPolyLineDeleteQuestion = true;
                }
            }

            GedoScanOfficePolyLineAnnotation polyLineAnnotation;
            Annotation[] annotationsToRemove;
            GedoScanOfficePointAnnotation pointAnnotation = parameter as GedoScanOfficePointAnnotation;
            if (pointAnnotation != null)
            {
                // Collects every vertex and middle point linked to the same polyline; annotations
                // of other types give null, which fails the comparison with true.
                annotationsToRemove = _viewModel.Plot.Model.Annotations.Where(a => (a as GedoScanOfficePointAnnotation)?.GedoScanOfficePolyLineAnnotation.Equals(pointAnnotation.GedoScanOfficePolyLineAnnotation) == true).ToArray();
                polyLineAnnotation = pointAnnotation.GedoScanOfficePolyLineAnnotation;
            }
            else
            {
                polyLineAnnotation = parameter as GedoScanOfficePolyLineAnnotation;
                if (polyLineAnnotation == null)
                {
                    return;
                }

                annotationsToRemove = _viewModel.Plot.Model.Annotations.Where(a => (a as GedoScanOfficePointAnnotation)?.GedoScanOfficePolyLineAnnotation.Equals(polyLineAnnotation) == true).ToArray();
            }

            // The matches were copied to an array so the collection is not changed while it is
            // being enumerated.
            foreach (Annotation annotation in annotationsToRemove)
            {
                _viewModel.Plot.Model.Annotations.Remove(annotation);
            }
            // Unlike point entries, this one carries no index or locations, only the polyline and
            // the two flags.
            UndoRedoPoint onePoint = new UndoRedoPoint { PolyLineAnnotation = polyLineAnnotation, IsPolyLine = true, IsDelete = true };
            _viewModel.UndoPoints.Add(onePoint);

            _viewModel.Plot.Model.Annotations.Remove(polyLineAnnotation);
            _viewModel.ResetEditPolyLines();
            ScanOfficeDatabase.RemovePolyLineAnnotation(polyLineAnnotation.PolyLineAnnotationID);
            OxyPlotHelper.HidePlotHint(_viewModel.Plot.Model.PlotView);
            _viewModel.IsInEditMode = false;
            _viewModel.Plot.RePlot(false);
        }
    }
}
