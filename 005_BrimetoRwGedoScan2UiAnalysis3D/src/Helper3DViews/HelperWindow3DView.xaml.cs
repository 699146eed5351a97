/*
 * Hosts the secondary point-cloud view inside a draggable panel and swaps it in and out as the
 * view model's IsActive flag changes. On activation it sets a wait cursor, defers creation of the
 * secondary view to the dispatcher, replaces the placeholder text block with it and binds it to
 * PointCloud3DViewModel; the cursor is reset once that view has loaded. On deactivation the view
 * is removed, unbound and disposed, and the placeholder returns. Dragging starts on the title
 * strip through OnDrag and continues in the internal OnMouseMove, which receives moves from its
 * caller and translates the control while clamping it inside its parent Grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Helper3DViews
{
    /// <summary>
    /// Interaction logic for HelperWindow3DView.xaml
    /// </summary>
    public partial class HelperWindow3DView : IDisposable
    {
        private PointCloud3DView _view;
        private bool _draging;
        private Grid _parentGrid;
        /// <summary>
        /// Mouse position in the parent grid at drag start; every later move is measured from this
        /// point.
        /// </summary>
        private Point _currentPosition;
        /// <summary>
        /// Offset already applied when the drag began; new movement is added to it, so repeated
        /// drags accumulate instead of snapping back to the origin.
        /// </summary>
        private TranslateTransform _previousTransform;
        /// <summary>
        /// Together with _rightBottomBorder, holds the control's edges relative to the grab point,
        /// taken at drag start; grabbing at (30,10) in a 200x150 control gives (-30,-10) here and
        /// (170,140) for the other.
        /// </summary>
        private Vector2D _leftTopBorder;
        private Vector2D _rightBottomBorder;
        /// <summary>
        /// Kept separately from DataContext so the IsActiveChanged handler can be detached from the
        /// old model when the context changes.
        /// </summary>
        private HelperWindow3DViewModel _viewModel;

        public HelperWindow3DView()
        {
            InitializeComponent();
            _draging = false;
            DataContextChanged += OnDataContextChanged;
            _previousTransform = new TranslateTransform(0, 0);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribe first so a replaced view model no longer drives this control.
            if (_viewModel != null)
            {
                _viewModel.IsActiveChanged -= OnIsActiveChanged;
            }

            // A context of another type leaves _viewModel pointing at the old model, which is now
            // unsubscribed.
            if (e.NewValue is HelperWindow3DViewModel viewModel)
            {
                _viewModel = viewModel;
                _viewModel.IsActiveChanged += OnIsActiveChanged;
            }
        }

        private void OnIsActiveChanged(object sender, EventArgs e)
        {
            if (_viewModel.IsActive)
            {
                // The wait cursor is set here and cleared only in Sde3DViewLoaded, after the new
                // view has finished loading.
                Application.Current.MainWindow.Cursor = Cursors.Wait;
                Action action = ActivateSde3DView;
                // Creation is queued on the dispatcher instead of run inline, so the IsActive
                // setter returns before the view is built.
                Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Normal);
            }
            else
            {
                DeactivateSde3DView(this, null);
            }
        }

        private void ActivateSde3DView()
        {
            // This control disposes the view it obtains here, either on deactivation or in
            // Dispose.
            _view = PointCloud3DView.GetSecondaryInstance();
            _view.Loaded += Sde3DViewLoaded;
            DockPanel.Children.Remove(LoadingPanel);
            DockPanel.Children.Add(_view);
            // Binding the DataContext resolves the path against this control's own DataContext,
            // the HelperWindow3DViewModel.
            _view.SetBinding(DataContextProperty, new System.Windows.Data.Binding("PointCloud3DViewModel"));
        }

        private void Sde3DViewLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // One-shot handler: detaching it stops a later reload of the same view from touching
            // the cursor again.
            _view.Loaded -= Sde3DViewLoaded;
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Cursor = null;
            }
        }

        /// <summary>
        /// Returns early when no view is active, so repeated deactivation does nothing.
        /// </summary>
        private void DeactivateSde3DView(object sender, ProjectChangedEventArgs e)
        {
            if (_view == null)
            {
                return;
            }

            DockPanel.Children.Remove(_view);
            // The view model is passed explicitly because the DataContext binding is cleared on
            // the next line.
            _view.UnregisterEvents(_viewModel.PointCloud3DViewModel);
            System.Windows.Data.BindingOperations.ClearBinding(_view, DataContextProperty);
            _view.Dispose();
            _view = null;
            DockPanel.Children.Add(LoadingPanel);
            // Puts the shared point-cloud view model back to following TrackToFollow once the
            // rendered view is gone.
            _viewModel.PointCloud3DViewModel.EnableTrackCamera(_viewModel.PointCloud3DViewModel.TrackToFollow);
        }

        private void OnDrag(object sender, MouseButtonEventArgs e)
        {
            // Dragging works only while the control sits directly in a Grid; otherwise the press
            // is ignored.
            _parentGrid = Parent as Grid;
            if (_parentGrid == null)
            {
                return;
            }
            _draging = true;
            _currentPosition = e.GetPosition(_parentGrid);
            Point pp = e.GetPosition(this);
            _leftTopBorder = new Vector2D(-pp.X, -pp.Y);
            _rightBottomBorder = _leftTopBorder + new Vector2D(ActualWidth, ActualHeight);

            if (RenderTransform is TranslateTransform renderTransform)
            {
                _previousTransform = renderTransform;
            }
        }

        internal void OnMouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed && _draging)
            {
                Point pt = e.GetPosition(_parentGrid);
                // The four clamps keep the whole control inside the grid: with the borders above
                // and an 800-wide grid, a pointer at x=700 would place the right edge at 870, so x
                // is pulled back to 800-170=630.
                if (pt.X + _rightBottomBorder.X > _parentGrid.ActualWidth)
                {
                    pt.X = _parentGrid.ActualWidth - _rightBottomBorder.X;
                }
                if (pt.Y + _rightBottomBorder.Y > _parentGrid.ActualHeight)
                {
                    pt.Y = _parentGrid.ActualHeight - _rightBottomBorder.Y;
                }
                if (pt.X + _leftTopBorder.X < 0)
                {
                    pt.X = -_leftTopBorder.X;
                }
                if (pt.Y + _leftTopBorder.Y < 0)
                {
                    pt.Y = -_leftTopBorder.Y;
                }

                // New offset is the start offset plus the clamped pointer movement since the drag
                // began.
                double offsetX = _previousTransform.X + pt.X - _currentPosition.X;
                double offsetY = _previousTransform.Y + pt.Y - _currentPosition.Y;

                TranslateTransform renderTransform = new TranslateTransform(offsetX, offsetY);
                RenderTransform = renderTransform;
            }
            else
            {
                // The drag ends on the first move that arrives without the left button pressed.
                _draging = false;
            }
        }

        /// <summary>
        /// Disposes the hosted view only if one is currently active.
        /// </summary>
        public void Dispose()
        {
            DataContextChanged -= OnDataContextChanged;
            if (_viewModel != null)
            {
                _viewModel.IsActiveChanged -= OnIsActiveChanged;
                _view?.UnregisterEvents(_viewModel.PointCloud3DViewModel);
            }
            _view?.Dispose();
            _view = null;
            System.GC.SuppressFinalize(this);
        }
    }
}
