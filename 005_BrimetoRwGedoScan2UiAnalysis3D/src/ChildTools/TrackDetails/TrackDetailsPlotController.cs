/*
 * Passes every mouse down, move, up and wheel event to handler delegates first, and falls back to
 * the default PlotController behaviour only when the handler returns false. Each override holds
 * the view's sync root lock while both run, so neither interleaves with other code that takes the
 * same lock. The constructor removes the built-in tracker bindings and instead starts an
 * OxyPlotMouseOverManipulator whenever the mouse enters the view.
 */
using OxyPlot;
using System;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Plot;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails
{
    /// <summary>
    /// A plot controller that passes mouse events to custom handlers before the default handling.
    /// </summary>
    internal sealed class TrackDetailsPlotController : PlotController
    {
        /// <summary>
        /// Each delegate returns true when it has consumed the event.
        /// </summary>
        private readonly Func<IView, OxyMouseDownEventArgs, bool> _mouseDownHandler;
        private readonly Func<IView, OxyMouseEventArgs, bool> _mouseMoveHandler;
        private readonly Func<IView, OxyMouseEventArgs, bool> _mouseUpHandler;
        private readonly Func<IView, OxyMouseWheelEventArgs, bool> _mouseWheelHandler;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TrackDetailsPlotController" /> class.
        /// </summary>
        public TrackDetailsPlotController(
            Func<IView, OxyMouseDownEventArgs, bool> mouseDownHandler,
            Func<IView, OxyMouseEventArgs, bool> mouseMoveHandler,
            Func<IView, OxyMouseEventArgs, bool> mouseUpHandler,
            Func<IView, OxyMouseWheelEventArgs, bool> mouseWheelHandler)
        {
            // All four handlers are required; a null one fails at construction rather than on the
            // first event.
            _mouseDownHandler = mouseDownHandler ?? throw new ArgumentNullException(nameof(mouseDownHandler));
            _mouseMoveHandler = mouseMoveHandler ?? throw new ArgumentNullException(nameof(mouseMoveHandler));
            _mouseUpHandler = mouseUpHandler ?? throw new ArgumentNullException(nameof(mouseUpHandler));
            _mouseWheelHandler = mouseWheelHandler ?? throw new ArgumentNullException(nameof(mouseWheelHandler));
            
            // Removes the built-in tracker commands, so presses no longer trigger any of OxyPlot's
            // tracking modes.
            this.Unbind(PlotCommands.Track);
            this.Unbind(PlotCommands.SnapTrack);
            this.Unbind(PlotCommands.SnapTrackTouch);
            this.Unbind(PlotCommands.PointsOnlyTrack);
            // A new hover manipulator is created for the entering view each time the mouse enters
            // it.
            var trackManipulator = new DelegatePlotCommand<OxyMouseEventArgs>(
                (view, controller, args) =>
                {
                    var manipulator = new OxyPlotMouseOverManipulator(view);
                    controller.AddHoverManipulator(view, manipulator, args);
                });
            this.Bind(new OxyMouseEnterGesture(), trackManipulator);
        }

        /// <summary>
        /// Defines a command that handles mouse down events on a <see cref="IView" />.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="args">The <see cref="OxyMouseDownEventArgs" /> instance containing the event data.</param>
        /// <returns><c>true</c> if the event was handled.</returns>
        public override bool HandleMouseDown(IView view, OxyMouseDownEventArgs args)
        {
            lock (GetSyncRoot(view))
            {
                // Short-circuit: the base handler runs only when the custom handler returns false,
                // e.g. for non-left buttons in TrackDetailsPlot.
                return _mouseDownHandler(view, args) || base.HandleMouseDown(view, args);
            }
        }
        
        /// <summary>
        /// Defines a command that handles mouse move events on a <see cref="IView" />.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="args">The <see cref="OxyMouseEventArgs" /> instance containing the event data.</param>
        /// <returns><c>true</c> if the event was handled.</returns>
        public override bool HandleMouseMove(IView view, OxyMouseEventArgs args)
        {
            lock (GetSyncRoot(view))
            {
                // A move during an active press in TrackDetailsPlot never reaches the base
                // handler.
                return _mouseMoveHandler(view, args) || base.HandleMouseMove(view, args);
            }
        }

        /// <summary>
        /// Defines a command that handles mouse up events on a <see cref="IView" />.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="args">The <see cref="OxyMouseEventArgs" /> instance containing the event data.</param>
        /// <returns><c>true</c> if the event was handled.</returns>
        public override bool HandleMouseUp(IView view, OxyMouseEventArgs args)
        {
            lock (GetSyncRoot(view))
            {
                // The base release handling runs only when no press was active in the custom
                // handler.
                return _mouseUpHandler(view, args) || base.HandleMouseUp(view, args);
            }
        }
        
        /// <summary>
        /// Defines a command that handles mouse-wheel events on a <see cref="IView" />.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="args">The <see cref="OxyMouseWheelEventArgs" /> instance containing the event data.</param>
        /// <returns><c>true</c> if the event was handled, <c>false</c> otherwise.</returns>
        public override bool HandleMouseWheel(IView view, OxyMouseWheelEventArgs args)
        {
            lock (GetSyncRoot(view))
            {
                // In TrackDetailsPlot, a wheel turn with modifier keys or without a current
                // position returns false and falls through to the base handling.
                return _mouseWheelHandler(view, args) || base.HandleMouseWheel(view, args);
            }
        }
    }
}
