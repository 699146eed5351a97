// Stand-in for OxyPlot.Wpf (not served): a plain control that lays an OxyPlot model out on a
// canvas, renders it through its render context and hands mouse input to the controller.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : ContentControl, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(PlotModel),
            typeof(PlotView), new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged()));

        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register(nameof(Controller),
            typeof(IPlotController), typeof(PlotView), new PropertyMetadata(null));

        private IPlotController _defaultController;

        protected IRenderContext renderContext;

        public PlotView()
        {
            Canvas = new Canvas { ClipToBounds = true, Background = System.Windows.Media.Brushes.Transparent };
            Content = Canvas;
            renderContext = new CanvasRenderContext(Canvas);
            Focusable = true;
            SizeChanged += (s, e) => InvalidatePlot(false);
        }

        protected Canvas Canvas { get; }

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public IPlotController Controller
        {
            get => (IPlotController)GetValue(ControllerProperty);
            set => SetValue(ControllerProperty, value);
        }

        public PlotModel ActualModel => Model;
        Model IView.ActualModel => Model;
        public IController ActualController => Controller ?? (_defaultController ??= new PlotController());
        public OxyRect ClientArea => new(0, 0, ActualWidth, ActualHeight);

        private void OnModelChanged()
        {
            ((IPlotModel)Model)?.AttachPlotView(this);
            InvalidatePlot(true);
        }

        public void InvalidatePlot(bool updateData = true)
        {
            var model = (IPlotModel)Model;
            if (model == null)
                return;
            model.Update(updateData);
            Canvas.Children.Clear();
            if (ActualWidth > 0 && ActualHeight > 0)
                model.Render(renderContext, ClientArea);
        }

        public void HideTracker() { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void HideZoomRectangle() { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void SetClipboardText(string text) => Clipboard.SetText(text);

        public void SetCursorType(CursorType cursorType) => Cursor = cursorType switch
        {
            CursorType.Pan => Cursors.Hand,
            CursorType.ZoomRectangle => Cursors.SizeNWSE,
            CursorType.ZoomHorizontal => Cursors.SizeWE,
            CursorType.ZoomVertical => Cursors.SizeNS,
            _ => Cursors.Arrow,
        };

        private ScreenPoint Position(MouseEventArgs e)
        {
            var p = e.GetPosition(this);
            return new ScreenPoint(p.X, p.Y);
        }

        private static OxyModifierKeys Modifiers()
        {
            var keys = OxyModifierKeys.None;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) keys |= OxyModifierKeys.Shift;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) keys |= OxyModifierKeys.Control;
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) keys |= OxyModifierKeys.Alt;
            return keys;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            CaptureMouse();
            e.Handled = ActualController.HandleMouseDown(this, new OxyMouseDownEventArgs
            {
                ChangedButton = (OxyMouseButton)((int)e.ChangedButton + 1),
                ClickCount = e.ClickCount,
                Position = Position(e),
                ModifierKeys = Modifiers(),
            });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            e.Handled = ActualController.HandleMouseMove(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ReleaseMouseCapture();
            e.Handled = ActualController.HandleMouseUp(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            ActualController.HandleMouseEnter(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ActualController.HandleMouseLeave(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            e.Handled = ActualController.HandleMouseWheel(this, new OxyMouseWheelEventArgs
            {
                Delta = e.Delta,
                Position = Position(e),
                ModifierKeys = Modifiers(),
            });
        }
    }
}
