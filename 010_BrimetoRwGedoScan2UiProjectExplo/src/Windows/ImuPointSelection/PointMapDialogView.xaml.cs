/*
 * Hosts the shared point cloud 3D view inside a dialog owned by the main window. The constructor
 * subscribes to the message bus and defers creating the view until the dispatcher is idle, so the
 * dialog appears first with its loading text. Once created, the view goes into the grid and is
 * bound to the view model's PointCloudViewModel property. Closing may ask for confirmation, then
 * unsubscribes, detaches and disposes the view, while key presses are forwarded to the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection
{
  /// <summary>
  ///   Loads and shows the point cloud 3D view for point selection.
  /// </summary>
  public partial class ImuPointSelectionDialogView : Window
  {
    private static readonly ILog Logger = LogManager.GetLogger("ImuPointSelectionDialogViewModel");

    /// <summary>
    /// Null until the idle callback runs, so a dialog closed before then skips the detach and
    /// dispose steps.
    /// </summary>
    private PointCloud3DView _pointCloud3DView;

    private bool _closingForSde3DView;


    public ImuPointSelectionDialogView()
    {
      InitializeComponent();

      //Keep the mainwindow focused
      Owner = Application.Current.MainWindow;

      // close this window if the user is opening the point SDE 3D view
      Core.Messaging.MessageBus.Sde3DViewOpening += OnSde3DViewOpening;
      Owner = Application.Current.MainWindow;

      var action = new Action(ActivateSde3DView);
      // ApplicationIdle priority runs the callback only after pending layout and rendering work,
      // so the dialog shows before the view is built.
      Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
    }

    /// <summary>
    /// Setting DialogResult on a modal window closes it, which runs OnWindowClosing.
    /// </summary>
    private void OnSde3DViewOpening(object sender, CancelEventArgs e)
    {
      // Don't ask if this window is closing because of SDE3dView visibility change
      _closingForSde3DView = true;
      DialogResult = false;
    }

    private void ActivateSde3DView()
    {
      Logger.Info("Initializing SDE 3D View...");
      var sde3DView = PointCloud3DView.GetPrimaryInstance(true);
      _pointCloud3DView = sde3DView;
      sde3DView.Loaded += Sde3DViewLoaded;
      Grid.Children.Add(sde3DView);
      Loading.Visibility = Visibility.Collapsed;
      
      // With no explicit source, the binding resolves PointCloudViewModel against the data context
      // inherited from this window.
      sde3DView.SetBinding(FrameworkElement.DataContextProperty,new System.Windows.Data.Binding("PointCloudViewModel"));
    }

    private void Sde3DViewLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
      // Unsubscribing makes this handler run only for the first Loaded event.
      _pointCloud3DView.Loaded -= Sde3DViewLoaded;

      // Activate the MainWindow cursors to see the changed cursor for this dialog
      Owner.Cursor = null;

      Logger.Info("SDE 3D View initialized");
    }

    private void OnWindowClosing(object sender, CancelEventArgs routedEventArgs)
    {
      var viewModel = DataContext as ImuPointSelectionDialogViewModel;
      if (viewModel == null)
      {
        return;
      }

      // Answering No cancels the close and leaves the subscription and the view in place.
      if (!viewModel.CloseImuPointSelectionWithoutMessage())
      {
        if (DialogResult != true && !_closingForSde3DView)
        {
          var localization = Wpf.Core.Localization.Localizer.Get("ImuPointSynchronizationDialog/PointListChanged/Message");
          var header = Wpf.Core.Localization.Localizer.Get("ImuPointSynchronizationDialog/PointListChanged/Header");
          var result = Wpf.Core.Dialogs.Show(localization, header, MessageBoxButton.YesNo, MessageBoxImage.Information, null);

          if (result == MessageBoxResult.No)
          {
            routedEventArgs.Cancel = true;
            return;
          }
        }
      }

      MessageBus.Sde3DViewOpening -= OnSde3DViewOpening;
      var pointCloud3DView = _pointCloud3DView;
      if (pointCloud3DView == null)
      {
        return;
      }

      // The view is taken out of this window's tree before it is disposed.
      Grid.Children.Remove(pointCloud3DView);
      pointCloud3DView.Dispose();
    }

    private void ImuPointSelectionDialogView_OnKeyDown(object sender, KeyEventArgs e)
    {
      var viewModel = DataContext as ImuPointSelectionDialogViewModel;

      base.OnKeyDown(e);
      if (viewModel == null) return;

      viewModel.KeyPress(e);
    }
  }
}
