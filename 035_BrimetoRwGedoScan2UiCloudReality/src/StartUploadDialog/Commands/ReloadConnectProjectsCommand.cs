/*
 * Reloads the project list of the upload view model by clearing the collection and then awaiting
 * the view model's load routine. The command is disabled while the view model is busy, and
 * ListenOn makes it re-query CanExecute whenever IsBusy changes.
 */
using System.Windows;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Commands;

/// <summary>Defines a command to reload brimeto connect list.</summary>
internal sealed class ReloadConnectProjectsCommand : AsyncCommandBase
{
    private readonly RealityCaptureUploadViewModel _vm;

    /// <summary>Initializes a new instance of the <see cref="ReloadConnectProjectsCommand"/> class.</summary>
    /// <param name="vm">A instance of <see cref="RealityCaptureUploadViewModel"/> type.</param>
    public ReloadConnectProjectsCommand(RealityCaptureUploadViewModel vm)
    {
        _vm = vm ?? throw new ArgumentNullException(nameof(vm));

        // Ask MVVM pattern to use CanExecuteChanged when IsBusy value has been changed on vm (and then re-evaluate the command state).
        ListenOn<RealityCaptureUploadViewModel, bool>(vm, v => v.IsBusy);
    }

    /// <summary>Called to determine if a command can be executed.</summary>
    /// <param name="parameter">The command parameter.</param>
    /// <returns>Returns true if the command can be executed.</returns>
    public override bool CanExecute(object? parameter) => !_vm.IsBusy;

    /// <summary>Clears the project list and loads it again.</summary>
    protected override async Task ExecuteAsync(object? parameter, CancellationToken ct)
    {
        // ReSharper disable once UnusedVariable
        var owner = (Window)parameter!;

        var vm = _vm;

        // Cleared first so entries from the previous load do not remain beside the reloaded ones.
        vm.BrimetoConnectProjects.Clear();

        await vm.SafeOnLoadedAsync();
    }
}
