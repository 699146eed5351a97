/*
 * Toggles the mode in which the user clicks a dimensioning to remove it. Unlike the other mode
 * commands, it stays enabled while its own mode is active, so a second execution switches the mode
 * off again. Each execution shows the localized hint and sets the pan cursor, and switching off
 * also cleans up the plot.
 */
using System.Globalization;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class RemoveDimensioningCommand : CommandBase
    {
        #region Private Fields
        private readonly Profile2DTool _viewModel;
        #endregion

        #region Constructor

        public RemoveDimensioningCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;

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

            ClickedToolbarButton button = _viewModel.ClickedToolbarButton;
            // Allowed from no mode or from its own mode, never while a polyline is being edited.
            return (button == ClickedToolbarButton.None || button == ClickedToolbarButton.RemoveDimensioning) && !_viewModel.IsInEditMode;
        }

        protected override void DoExecute(object parameter)
        {
            // The first call sets RemoveDimensioning; the next call, made from that mode, returns
            // to None.
            _viewModel.ClickedToolbarButton = _viewModel.ClickedToolbarButton == ClickedToolbarButton.RemoveDimensioning
                ? ClickedToolbarButton.None
                : ClickedToolbarButton.RemoveDimensioning;

            KeyGesture leftClickMouseModifier = new KeyGesture(Key.Escape);
            KeyGesture rightClickMouseModifier = new KeyGesture(Key.Enter);
            string leftClickMouseModifierString = leftClickMouseModifier.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            string rightClickMouseModifierString = rightClickMouseModifier.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);

            string selectionModification = Localizer.Get("OxyPlotTooltip/SelectDimensioningToRemove");
            string resetModification = Localizer.Get("OxyPlotTooltip/EndEditingPolyLine", leftClickMouseModifierString, rightClickMouseModifierString);
            OxyPlotHelper.ShowPlotHint(_viewModel.Plot.Model.PlotView, $"{selectionModification}\n{resetModification}");

            // The cursor is set to pan in both directions of the toggle.
            _viewModel.Plot.Model.PlotView.SetCursorType(OxyPlot.CursorType.Pan);
            // Runs after the toggle, so the cleanup happens only when the mode has just been
            // switched off.
            if (_viewModel.ClickedToolbarButton != ClickedToolbarButton.RemoveDimensioning)
            {
                _viewModel.CleanUpPlot();
            }
        }
        #endregion
    }
}
