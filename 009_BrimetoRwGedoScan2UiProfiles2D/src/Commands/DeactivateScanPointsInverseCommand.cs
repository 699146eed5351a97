/*
 * Starts the inverse deactivation mode for scan points on the profile plot. It differs from the
 * plain deactivation command only in the mode value and the hint text key. Executing changes no
 * scan points; it only sets the view model's toolbar mode and shows a localized hint.
 */
using System.Globalization;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class DeactivateScanPointsInverseCommand : CommandBase
    {
        #region Private Fields
        private readonly Profile2DTool _viewModel;
        #endregion

        #region Constructor

        public DeactivateScanPointsInverseCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
            // Re-evaluates CanExecute on every mode change, so the command is blocked while any
            // mode, this one included, is active.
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
            _viewModel.ClickedToolbarButton = ClickedToolbarButton.DeactivatePointsInverse;
            KeyGesture rightClickMouseModifier = new KeyGesture(Key.Escape);
            // The hint names Escape as the key that leaves the mode, spelled in the current UI
            // culture.
            string rightClickMouseModifierString = rightClickMouseModifier.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);

            string selectionModification = Localizer.Get("OxyPlotTooltip/DeactivatePointsInverse");
            string resetModification = Localizer.Get("OxyPlotTooltip/CancelPolyLine", rightClickMouseModifierString);
            OxyPlotHelper.ShowPlotHint(_viewModel.Plot.Model.PlotView, $"{selectionModification}\n{resetModification}");
        }
        #endregion
    }
}
