/*
 * Plot controller of the OxyPlot extensions library (absent from the repo; written from its
 * callers): the default OxyPlot bindings plus one handler each for mouse down, move, up and wheel that a
 * tool sets; a handler that returns true has handled the event and stops the default binding.
 */
using OxyPlot;

namespace Brimeto.Rw.OxyPlotExtensions;

public class BasePlotController : PlotController
{
    private Func<IView, OxyMouseDownEventArgs, bool>? _mouseDown;
    private Func<IView, OxyMouseEventArgs, bool>? _mouseMove;
    private Func<IView, OxyMouseEventArgs, bool>? _mouseUp;
    private Func<IView, OxyMouseWheelEventArgs, bool>? _mouseWheel;

    public void SetMouseDownHandler(Func<IView, OxyMouseDownEventArgs, bool> handler) => _mouseDown = handler;

    public void SetMouseMoveHandler(Func<IView, OxyMouseEventArgs, bool> handler) => _mouseMove = handler;

    public void SetMouseUpHandler(Func<IView, OxyMouseEventArgs, bool> handler) => _mouseUp = handler;

    public void SetMouseWheelHandler(Func<IView, OxyMouseWheelEventArgs, bool> handler) => _mouseWheel = handler;

    public override bool HandleMouseDown(IView view, OxyMouseDownEventArgs args)
    {
        return (_mouseDown?.Invoke(view, args) ?? false) || base.HandleMouseDown(view, args);
    }

    public override bool HandleMouseMove(IView view, OxyMouseEventArgs args)
    {
        return (_mouseMove?.Invoke(view, args) ?? false) || base.HandleMouseMove(view, args);
    }

    public override bool HandleMouseUp(IView view, OxyMouseEventArgs args)
    {
        return (_mouseUp?.Invoke(view, args) ?? false) || base.HandleMouseUp(view, args);
    }

    public override bool HandleMouseWheel(IView view, OxyMouseWheelEventArgs args)
    {
        return (_mouseWheel?.Invoke(view, args) ?? false) || base.HandleMouseWheel(view, args);
    }
}
