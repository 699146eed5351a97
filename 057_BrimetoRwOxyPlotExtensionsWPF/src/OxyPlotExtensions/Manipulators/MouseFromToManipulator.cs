/*
 * Mouse manipulator of the OxyPlot extensions library (absent from the repo; written from its
 * callers): drags a rectangle from the press to the release point, optionally showing it, and
 * hands the two corners (data coordinates) and their bounds to the completion callback.
 */
using Brimeto.Rw.Core.VectorMath.Geometry;
using OxyPlot;

namespace Brimeto.Rw.OxyPlotExtensions.Manipulators;

public class MouseFromToManipulator : MouseManipulator
{
    private readonly Action<DataPoint, DataPoint, Bounds2D> _completed;
    private ScreenPoint _start;

    public MouseFromToManipulator(IPlotView plotView, Action<DataPoint, DataPoint, Bounds2D> completed)
        : base(plotView)
    {
        _completed = completed;
    }

    public CursorType Cursor { get; set; } = CursorType.Default;

    public bool ShowSelectionRectangle { get; set; }

    public override void Started(OxyMouseEventArgs e)
    {
        base.Started(e);
        _start = e.Position;
        PlotView.SetCursorType(Cursor);
        e.Handled = true;
    }

    public override void Delta(OxyMouseEventArgs e)
    {
        base.Delta(e);
        if (ShowSelectionRectangle)
        {
            PlotView.ShowZoomRectangle(new OxyRect(_start, e.Position));
        }

        e.Handled = true;
    }

    public override void Completed(OxyMouseEventArgs e)
    {
        base.Completed(e);
        PlotView.HideZoomRectangle();
        PlotView.SetCursorType(CursorType.Default);

        var model = PlotView.ActualModel;
        if (model != null && model.Axes.Count >= 2)
        {
            var xAxis = model.DefaultXAxis ?? model.Axes[0];
            var yAxis = model.DefaultYAxis ?? model.Axes[1];
            var from = xAxis.InverseTransform(_start.X, _start.Y, yAxis);
            var to = xAxis.InverseTransform(e.Position.X, e.Position.Y, yAxis);
            _completed(from, to, new Bounds2D(from.X, from.Y, to.X, to.Y));
        }

        e.Handled = true;
    }
}
