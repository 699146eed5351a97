/*
 * Lists the scan-reader plugins known to the plugin broker for the plugins dialog, showing a
 * loading state until the list is filled on load.
 */
using System.Collections.ObjectModel;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.ScanReaderPlugin;
using Brimeto.Rw.Plugins;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.App.Windows;

public class PluginsViewModel : ViewModelBase
{
    /// <summary>
    /// Starts true, so the view shows loading until OnLoaded has filled the list.
    /// </summary>
    private bool _isLoading = true;

    public PluginsViewModel()
    {
        ScanReaderPlugins = new ObservableCollection<ScanReaderPluginViewModel>();
    }

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (_isLoading != value)
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
    }

    public ObservableCollection<ScanReaderPluginViewModel> ScanReaderPlugins
    {
        get;
    }

    public override void OnLoaded(object sender)
    {
        // Fill plugin lists
        foreach (var plugin in PluginBroker.Instance.ScanReaderPlugins)
        {
            // Entries come from ScanReaderPluginViewModel.GetSingleton, keyed by the plugin's
            // metadata type, rather than being created here.
            var vm = ScanReaderPluginViewModel.GetSingleton(plugin.Metadata.Type);
            ScanReaderPlugins.Add(vm);
        }
        base.OnLoaded(sender);
        IsLoading = false;
    }
}
