/*
 * Starts free dimensioning mode on the plot. It is available only when the dimensioning licence
 * check passes, no toolbar mode is active and the plot is not in edit mode, so unlike the
 * nearest-point command it cannot be switched off from its own button. Execution ends polyline
 * editing, saves and cleans up the plot, enters the mode named by the parameter and shows key
 * hints.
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
    /// Command for the free dimensioning.
    /// </summary> 
    public class AddFreeDimensioningCommand : Wpf.Core.Commands.CommandBase
    {
        private readonly Profile2DTool _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddFreeDimensioningCommand"/> class.
        /// </summary>
        /// <param name="profile2DTool">The profile2D tool.</param>
        public AddFreeDimensioningCommand(Profile2DTool profile2DTool)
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

            return _viewModel.ClickedToolbarButton == ClickedToolbarButton.NotClicked && !_viewModel.IsInEditMode;
        }

        /// <inheritdoc />
        protected override void DoExecute(object parameter)
        {
            _viewModel.ResetEditPolyLines();
            _viewModel.SavePolyLines();
            _viewModel.CleanUpPlot();
            // The command parameter must be a boxed ClickedToolbarButton naming the mode to enter;
            // any other value makes this cast throw.
            _viewModel.ClickedToolbarButton = (ClickedToolbarButton)parameter;

            var enterKeyGesture = new KeyGesture(Key.Enter);
            var escapeKeyGesture = new KeyGesture(Key.Escape);

            var startPolyLine = enterKeyGesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            var cancelPolyLine = escapeKeyGesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);

            var startHint = Localizer.Get("OxyPlotTooltip/SelectDimensioningStartPoint");
            // The escape and enter key names fill the placeholders in that order, as in the
            // nearest-point command.
            var cancelHint = Localizer.Get("OxyPlotTooltip/EndEditingPolyLine", [cancelPolyLine, startPolyLine]);

            OxyPlotHelper.ShowPlotHint(_viewModel.Plot.Model.PlotView, startHint + "\n" + cancelHint);
        }
    }
}
