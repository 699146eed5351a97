/*
 * Hosts the secondary point-cloud 3D view in a dock panel and swaps it in and out as the helper
 * tool's view model turns visible or hidden. The view tracks its DataContext to find a
 * HelperTool3DViewModel and listens for IsVisible changes. Activation and deactivation are queued
 * on the dispatcher rather than run inside the change notification. While the 3D view loads, the
 * main window shows a wait cursor, which is cleared on Loaded; while the view is hidden, the
 * loading placeholder takes its place.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Helper3DViews
{
  public sealed partial class HelperTool3DView : IDisposable
  {
    public HelperTool3DView()
    {
      InitializeComponent();

      DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// A new view model is subscribed to and, if it is already visible, activated; any other new
    /// context drops the previous subscription.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (e.NewValue is HelperTool3DViewModel vm)
      {
        if (_viewModel != null)
        {
          _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }
        _viewModel = vm;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;

        if (_viewModel.IsVisible)
        {
          if (Application.Current.MainWindow != null)
          {
            Application.Current.MainWindow.Cursor = Cursors.Wait;
          }
          var activateSdeAction = new Action(ActivateSde3DView);
          Dispatcher?.BeginInvoke(activateSdeAction, System.Windows.Threading.DispatcherPriority.Normal);
        }
      }
      else if (_viewModel != null)
      {
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _viewModel = null;
      }
    }

    private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName != nameof(HelperTool3DViewModel.IsVisible)) { return; }
      if (sender is not HelperTool3DViewModel vm) { throw new ApplicationException(); }

      if (vm.IsVisible)
      {
        if (Application.Current.MainWindow != null)
        {
          Application.Current.MainWindow.Cursor = Cursors.Wait;
        }
        var activateSdeAction = new Action(ActivateSde3DView);
        Dispatcher?.BeginInvoke(activateSdeAction, System.Windows.Threading.DispatcherPriority.Normal);
      }
      else
      {
        var deactivateSdeAction = new Action(DeactivateSde3DView);
        Dispatcher?.BeginInvoke(deactivateSdeAction, System.Windows.Threading.DispatcherPriority.Normal);
        // Runs before the queued deactivation, since BeginInvoke only schedules it.
        PointCloud3DView.RefreshAllViews();
      }
    }

    /// <summary>
    /// Replaces the placeholder with the secondary PointCloud3DView and binds its DataContext to
    /// PointCloud3DViewModel; Loaded is hooked before the view enters the tree.
    /// </summary>
    private void ActivateSde3DView()
    {
      _view = PointCloud3DView.GetSecondaryInstance();
      _view.Loaded += Sde3DViewLoaded;
      DockPanel.Children.Remove(LoadingPanel);
      DockPanel.Children.Add(_view);
      _view.SetBinding(DataContextProperty, new Binding(nameof(HelperTool3DViewModel.PointCloud3DViewModel)));
    }

    private void Sde3DViewLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
      // One-shot: the handler unsubscribes on the first Loaded.
      _view.Loaded -= Sde3DViewLoaded;
      if (Application.Current.MainWindow != null)
      {
        Application.Current.MainWindow.Cursor = null;
      }
    }

    /// <summary>
    /// Undoes activation in reverse: removes and unregisters the view, clears the binding, disposes
    /// it and restores the placeholder. Does nothing when no view is active.
    /// </summary>
    private void DeactivateSde3DView()
    {
      if (_view == null) { return; }
      DockPanel.Children.Remove(_view);
      _view.UnregisterEvents(_viewModel.PointCloud3DViewModel);

      BindingOperations.ClearBinding(_view, DataContextProperty);

      _view.Dispose();
      _view.Loaded -= Sde3DViewLoaded;
      _view = null;

      DockPanel.Children.Add(LoadingPanel);
    }

    public void Dispose()
    {
      DataContextChanged -= OnDataContextChanged;
      if (_viewModel != null)
      {
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _view?.UnregisterEvents(_viewModel.PointCloud3DViewModel);
        _viewModel = null;
      }
      if (_view != null)
      {
        _view.Loaded -= Sde3DViewLoaded;
      }
      _view?.Dispose();
      _view = null;
    }

    #region Fields

    private PointCloud3DView _view;
    private HelperTool3DViewModel _viewModel;

    #endregion Fields
  }
}
