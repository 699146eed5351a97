/*
 * Opens the upload dialog for one 3D analysis: builds its view model, loads the online projects
 * once the window is shown and shows the window modally over the main window.
 */
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Export;

/// <summary>Command that shows the upload dialog for a 3D analysis.</summary>
public sealed class UploadToRealityCaptureCommand : CommandBase
{
    private readonly IAnalysis3D _analysis;

    public UploadToRealityCaptureCommand(IAnalysis3D analysis)
    {
        _analysis = analysis ?? throw new ArgumentNullException(nameof(analysis));
    }

    protected override void DoExecute(object parameter)
    {
        var vm = new RealityCaptureUploadViewModel(_analysis);
        var window = new RealityCaptureUploadWindow { DataContext = vm, Owner = Application.Current?.MainWindow };
        window.Loaded += async (_, _) => await vm.SafeOnLoadedAsync();
        window.ShowDialog();
    }
}
