/*
 * Toggles the interactive nearest-point dimensioning mode on the plot. CanExecute allows it when
 * the licence check passes, the plot is not in edit mode, and either no toolbar mode or this same
 * mode is active, so a second click switches the mode off. Each execution ends polyline editing,
 * saves the polylines, flips the mode and shows key hints.
 */
using System.Globalization;
using System.Windows.Input;
using OxyPlot;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    /// <summary>
    /// Command for add a nearest point dimensioning.
    /// </summary> 
    public class AddDimensioningNearestPointCommand : Wpf.Core.Commands.CommandBase
    {
        private readonly Profile2DTool _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddDimensioningNearestPointCommand"/> class.
        /// </summary>
        /// <param name="profile2DTool">The profile2D tool.</param>
        public AddDimensioningNearestPointCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
            ListenOn(_viewModel, (p) => p.ClickedToolbarButton);
            ListenOn(_viewModel, (p) => p.IsInEditMode);
        }

        /// <inheritdoc/>
        public override bool CanExecute(object parameter)
        {
            if (!AppArmor.Check((uint)AddOnType.Profile2dDimensioning))
            {
                return false;
            }

            // Accepting its own mode as well as NotClicked is what lets the button act as a
            // toggle.
            var isAllowedToUse = _viewModel.ClickedToolbarButton == ClickedToolbarButton.NotClicked || _viewModel.ClickedToolbarButton == ClickedToolbarButton.AddNearestPointDimensioning;
            return isAllowedToUse && !_viewModel.IsInEditMode;
        }

        /// <inheritdoc/>
        protected override void DoExecute(object parameter)
        {
            // Editing state is reset and the polylines are saved before the mode changes.
            _viewModel.ResetEditPolyLines();
            _viewModel.SavePolyLines();
            _viewModel.ClickedToolbarButton = _viewModel.ClickedToolbarButton != ClickedToolbarButton.AddNearestPointDimensioning
                ? ClickedToolbarButton.AddNearestPointDimensioning : ClickedToolbarButton.NotClicked;

            var enterKeyGesture = new KeyGesture(Key.Enter);
            var escapeKeyGesture = new KeyGesture(Key.Escape);

            // Key names are rendered for the current UI culture so the hint uses the user's
            // language.
            var startPolyLine = enterKeyGesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            var cancelPolyLine = escapeKeyGesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);

            var startHint = Localizer.Get("OxyPlotTooltip/SelectDimensioningStartPoint");
            // The escape and enter key names fill the hint's placeholders in that order.
            var cancelHint = Localizer.Get("OxyPlotTooltip/EndEditingPolyLine", [cancelPolyLine, startPolyLine]);

            OxyPlotHelper.ShowPlotHint(_viewModel.Plot.Model.PlotView, startHint + "\n" + cancelHint);

            // When this execution has just switched the mode off, the plot is cleaned up.
            if (_viewModel.ClickedToolbarButton != ClickedToolbarButton.AddNearestPointDimensioning)
            {
                _viewModel.CleanUpPlot();
            }
        }
    }
}
