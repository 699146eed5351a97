/*
 * Puts the 2D profile tool into the mode for removing polyline points and shows a hint on the plot
 * telling the user what to do and how to cancel. Running the command only switches
 * ClickedToolbarButton and shows the hint; it removes no points itself. The command stays
 * unavailable while any other toolbar mode is active.
 */
using System.Globalization;
using OxyPlot;
using OxyPlot.Annotations;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class RemovePolyLinePointsCommand : CommandBase
    {
        private readonly Profile2DTool _viewModel;

        public RemovePolyLinePointsCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;

            ListenOn(_viewModel, p => p.ClickedToolbarButton);
        }

        public override bool CanExecute(object parameter)
        {
            // Without a passing license check the command is unavailable, whatever the current
            // mode.
            if (AppArmor.Check(202u) == false) return false;
            
            return _viewModel.ClickedToolbarButton == ClickedToolbarButton.None;
        }

        protected override void DoExecute(object parameter)
        {
            _viewModel.ClickedToolbarButton = ClickedToolbarButton.RemovePolyLinePoints;
            var keyGesture = new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Return);
            var humanReadable = Localizer.Get("OxyPlotTooltip/SelectAreaToRemovePolyLinePoints");
            // The Return key is named in the display form of the current UI culture and inserted
            // into the localized cancel text, which is shown on a second line below the area hint.
            var abortString = keyGesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            var cancel = Localizer.Get("OxyPlotTooltip/CancelPolyLine", abortString);
            OxyPlotHelper.ShowPlotHint(_viewModel.Plot.Model.PlotView, humanReadable + "\n" + cancel);
        }
    }
}
