/*
 * Sends mouse input first to the HeightPositionReferencesEditorPlot and uses the default
 * PlotController handling only when the plot does not take the event. Every handler runs under the
 * plot's SyncRoot, so input handling and other users of that lock do not interleave.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Windows;

namespace Brimeto.Rw.OxyPlotExtensions.WPF.Plots.HeightPositionReferenceEditor
{
    public sealed class HeightPositionReferencesEditorController : PlotController
    {
        private readonly HeightPositionReferencesEditorPlot _plot;
        private readonly object _lock;

        public HeightPositionReferencesEditorController(HeightPositionReferencesEditorPlot plot)
        {
            _plot = plot;
            // If SyncRoot is null, the private object only serialises this controller's own calls.
            _lock = plot.SyncRoot ?? new object();

            // Unbinding the tracker commands stops the default tracker from reacting to hover and
            // clicks over the editor.
            Unbind(PlotCommands.Track);
            Unbind(PlotCommands.SnapTrack);
            Unbind(PlotCommands.SnapTrackTouch);
            Unbind(PlotCommands.PointsOnlyTrack);
        }

        public override bool HandleMouseEnter(IView view, OxyMouseEventArgs args)
        {
            lock (_lock)
            {
                return _plot.HandleMouseEnter(view, args) || base.HandleMouseEnter(view, args);
            }
        }

        public override bool HandleMouseLeave(IView view, OxyMouseEventArgs args)
        {
            lock (_lock)
            {
                // Same pattern as HandleMouseEnter: the plot gets the event first, then the default handling.
                return _plot.HandleMouseLeave(view, args) || base.HandleMouseLeave(view, args);
            }
        }

        public override bool HandleMouseDown(IView view, OxyMouseDownEventArgs args)
        {
            lock (_lock)
            {
                return _plot.HandleMouseDown(view, args) || base.HandleMouseDown(view, args);
            }
        }

        public override bool HandleMouseMove(IView view, OxyMouseEventArgs args)
        {
            lock (_lock)
            {
                // True while any default manipulator is active, such as a pan or zoom in progress.
                // The plot receives this so it knows a default manipulation is under way.
                var reallyEditing =
                    MouseDownManipulators.Any() ||
                    MouseHoverManipulators.Any() ||
                    TouchManipulators.Any();

                return _plot.HandleMouseMove(view, args, reallyEditing) || base.HandleMouseMove(view, args);
            }
        }
    }
}
