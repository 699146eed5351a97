/*
 * Switches the profile plot into the mode where the user picks dimensioning end points, after
 * ending any polyline edit. The command is available only while no toolbar mode is active and no
 * polyline is being edited. Pending polyline edits are reset and saved, and the plot is cleaned,
 * before the mode flag is set. A localized hint naming the Escape and Enter keys is then shown on
 * the plot view.
 */
using System.Globalization;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class AddTrackRelatedDimensioningCommand : CommandBase
    {
        #region Private Fields
        private readonly Profile2DTool _viewModel;
        #endregion

        #region Constructor

        public AddTrackRelatedDimensioningCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;

            // Re-evaluates CanExecute whenever either of these view model properties changes, so
            // the button is disabled while another mode or an edit is active.
            ListenOn(_viewModel, p => p.ClickedToolbarButton);
            ListenOn(_viewModel, p => p.IsInEditMode);
        }

        #endregion

        #region Public Functions

        public override bool CanExecute(object parameter)
        {
            if (!AppArmor.Check((uint)AppModulGedoScan.Profiles))
            {
                return false;
            }

            return _viewModel.ClickedToolbarButton == ClickedToolbarButton.None && !_viewModel.IsInEditMode;
        }

        protected override void DoExecute(object parameter)
        {
            _viewModel.ResetEditPolyLines();
            _viewModel.SavePolyLines();
            _viewModel.CleanUpPlot();

            _viewModel.ClickedToolbarButton = ClickedToolbarButton.AddTrackRelatedDimensioning;

            KeyGesture leftClickMouseModifier = new KeyGesture(Key.Escape);
            KeyGesture rightClickMouseModifier = new KeyGesture(Key.Enter);
            // Key names are rendered in the current UI culture so the hint matches the interface
            // language.
            string leftClickMouseModifierString = leftClickMouseModifier.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            string rightClickMouseModifierString = rightClickMouseModifier.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);

            string selectionModification = Localizer.Get("OxyPlotTooltip/SelectDimensioningEndPoint");
            string resetModification = Localizer.Get("OxyPlotTooltip/EndEditingPolyLine", leftClickMouseModifierString, rightClickMouseModifierString);
            OxyPlotHelper.ShowPlotHint(_viewModel.Plot.Model.PlotView, $"{selectionModification}\n{resetModification}");
        }
        #endregion
    }
}
