/*
 * Starts the mode in which scan points are deactivated on the profile plot. Executing only sets
 * the view model's toolbar mode and shows a localized hint naming the Escape key; the command
 * itself changes no scan points.
 */
using System.Globalization;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class DeactivateScanPointsCommand : CommandBase
    {
        #region Private Fields
        private readonly Profile2DTool _viewModel;
        #endregion

        #region Constructor

        public DeactivateScanPointsCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
            // Once the mode is set, CanExecute turns false and stays so until the mode returns to
            // None, because this listener re-evaluates it on every change.
            ListenOn(profile2DTool, p => p.ClickedToolbarButton);
        }
        #endregion

        #region Public Functions

        public override bool CanExecute(object parameter)
        {
            if (!AppArmor.Check((uint)AppModulGedoScan.Profiles))
            {
                return false;
            }

            return _viewModel.ClickedToolbarButton == ClickedToolbarButton.None;
        }

        protected override void DoExecute(object parameter)
        {
            _viewModel.ClickedToolbarButton = ClickedToolbarButton.DeactivatePoints;
            KeyGesture rightClickMouseModifier = new KeyGesture(Key.Escape);
            // Escape is shown in the current UI culture's key naming as the way to leave the mode.
            string rightClickModifierString = rightClickMouseModifier.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);

            string selectionModification = Localizer.Get("OxyPlotTooltip/DeactivatePoints");
            string resetModification = Localizer.Get("OxyPlotTooltip/CancelPolyLine", rightClickModifierString);
            OxyPlotHelper.ShowPlotHint(_viewModel.Plot.Model.PlotView, $"{selectionModification}\n{resetModification}");
        }
        #endregion
    }
}
