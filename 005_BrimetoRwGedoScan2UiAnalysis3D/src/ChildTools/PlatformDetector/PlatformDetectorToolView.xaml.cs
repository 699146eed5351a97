/*
 * Code-behind for the platform detector tool view. While the tool is busy with automatic sampling
 * it shows the busy dialog, whose cancel button stops the sampling chain, and closes it when the
 * tool is no longer busy.
 */
using System.ComponentModel;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ToolDialogs;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector;

public partial class PlatformDetectorToolView {
	private PlatformDetectorBusyDialog _busyDialog;

	public PlatformDetectorToolView() {
		InitializeComponent();
		DataContextChanged += OnDataContextChanged;
	}

	private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
		if (e.OldValue is PlatformDetectorTool oldTool) {
			oldTool.PropertyChanged -= OnToolPropertyChanged;
		}
		if (e.NewValue is PlatformDetectorTool newTool) {
			newTool.PropertyChanged += OnToolPropertyChanged;
		}
	}

	private void OnToolPropertyChanged(object sender, PropertyChangedEventArgs e) {
		if (e.PropertyName != nameof(PlatformDetectorTool.IsBusy) || sender is not PlatformDetectorTool tool) {
			return;
		}
		// Modeless, so the awaited detection keeps running on the UI thread behind it.
		if (tool.IsBusy && tool.Settings.UseAutoSampling) {
			_busyDialog = new PlatformDetectorBusyDialog { DataContext = tool, Owner = Application.Current.MainWindow };
			_busyDialog.Show();
		} else if (_busyDialog != null) {
			if (_busyDialog.IsLoaded) {
				_busyDialog.Close();
			}
			_busyDialog = null;
		}
	}
}
