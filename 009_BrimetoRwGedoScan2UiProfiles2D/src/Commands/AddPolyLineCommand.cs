/*
 * Starts drawing a new polyline on the plot. It is enabled only while the plot may be edited, no
 * toolbar mode is active and no edit is in progress, and unlike the dimensioning commands it has
 * no licence check. Execution cleans up the plot, switches to polyline mode and shows hints for
 * the start, undo, finish and cancel keys. It then adds an empty preview polyline, which the view
 * model keeps as its added polyline.
 */
using System.Globalization;
using System.Windows.Input;
using OxyPlot;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    /// <summary>
    /// Command for add a poly line.
    /// </summary> 
    public class AddPolyLineCommand : Wpf.Core.Commands.CommandBase
    {
        private readonly Profile2DTool _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddPolyLineCommand"/> class.
        /// </summary>
        /// <param name="profile2DTool">The profile2D tool.</param>
        public AddPolyLineCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
            ListenOn(_viewModel, (p) => p.ClickedToolbarButton);
            ListenOn(_viewModel, (p) => p.IsInEditMode);
            ListenOn(_viewModel, (p) => p.CanEditPlot);
        }

        /// <inheritdoc />
        public override bool CanExecute(object parameter)
        {
            return _viewModel.CanEditPlot && _viewModel.ClickedToolbarButton == ClickedToolbarButton.NotClicked && !_viewModel.IsInEditMode;
        }

        /// <inheritdoc />
        protected override void DoExecute(object parameter)
        {
            _viewModel.CleanUpPlot();
            _viewModel.ClickedToolbarButton = ClickedToolbarButton.AddPolyLine;

            var enterKeyGesture = new KeyGesture(Key.Enter);
            var escapeKeyGesture = new KeyGesture(Key.Escape);
            var undoPolyLineGesture = new KeyGesture(Key.Z, ModifierKeys.Control);
            var startPolyLine = enterKeyGesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            var cancelPolyLine = escapeKeyGesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            // Ctrl+Z, Enter and Escape are shown by their names for the current UI culture.
            var undoLastAction = undoPolyLineGesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);

            var startHint = Localizer.Get("OxyPlotTooltip/SelectStartPoint");
            var undoHint = Localizer.Get("OxyPlotTooltip/UndoLast", [undoLastAction]);
            var enterHint = Localizer.Get("OxyPlotTooltip/FinishPolyLine", [startPolyLine]);
            var escapeHint = Localizer.Get("OxyPlotTooltip/CancelPolyLine", [cancelPolyLine]);
            OxyPlotHelper.ShowPlotHint(_viewModel.Plot.Model.PlotView, startHint + "\n" + undoHint + "\n" + enterHint + "\n" + escapeHint);

            // The preview annotation is stored on the view model and also added to the plot's
            // annotations, so both refer to the same object.
            _viewModel.AddedPolyLine = new GedoScanOfficePolyLineAnnotation { EntityLayer = "Preview", Color = PolyLineConstants.PreviewPolyLineColor };
            _viewModel.Plot.Model.Annotations.Add(_viewModel.AddedPolyLine);
            // Axis clipping is turned off so the preview is drawn outside the axes' area as well.
            _viewModel.AddedPolyLine.ClipByXAxis = false;
            _viewModel.AddedPolyLine.ClipByYAxis = false;
        }
    }
}
