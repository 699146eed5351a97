/*
 * Modal window that runs automatic detection through its view model. Once the window is closed and
 * the view model has stopped, it returns that view model's current result. While the window is
 * loaded it holds an SdeLoadingManagerPause, which is released on unload or Dispose.
 */
using System;
using System.Windows;
using System.Threading.Tasks;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.DetectionDialog;

/// <summary>
/// Interaction logic for AutomaticDetectionDialog.xaml
/// </summary>
public partial class AutomaticDetectionDialog : Window, IDisposable
{
  private readonly AutomaticDetectionViewModel _viewModel;
  private IDisposable _sdeLoadingManagerPause;

  [Obsolete("Designer only")]
  public AutomaticDetectionDialog()
  {
    InitializeComponent();
  }

  public AutomaticDetectionDialog(TrackDetectorTool trackDetectorTool)
  {
    InitializeComponent();
    if (trackDetectorTool is null)
    {
      throw new ArgumentNullException();
    }
    Owner = System.Windows.Application.Current.MainWindow;

    _viewModel = new AutomaticDetectionViewModel(trackDetectorTool, this);
    DataContext = _viewModel;
    Loaded += OnLoaded;
    Unloaded += OnUnloaded;
  }
  public async Task<Brimeto.Rw.GedoScan2.Core.RailDetection.DetectionResult> ShowAutomaticDetectionDialogAsync()
  {
    // ShowDialog blocks until the window closes; the view model is then stopped and awaited before
    // the using block disposes it.
    using (_viewModel)
    {
      ShowDialog();
      await _viewModel.StopAndWaitForCompletionAsync();
    }
    return _viewModel.CurrentDetectionResult;
  }

  private void OnLoaded(object sender, RoutedEventArgs args)
  {
    // The ??= keeps a single pause even if Loaded is raised again, and both handlers unsubscribe
    // themselves after their first call.
    _sdeLoadingManagerPause ??= new Brimeto.Sde.SdeLoadingManagerPause();
    
    _viewModel.OnLoaded(sender);
    Loaded -= OnLoaded;
  }

  private void OnUnloaded(object sender, RoutedEventArgs e)
  {
    _sdeLoadingManagerPause?.Dispose();
    _sdeLoadingManagerPause = null;
    Unloaded -= OnUnloaded;
  }

  public void Dispose()
  {
    _viewModel?.Dispose();
    _sdeLoadingManagerPause?.Dispose();
  }
}
