/*
 * Busy-dialog view model holding the cancellation source for a running detection. StartNew must be
 * called before each run, because it replaces the source and CancelCommand cancels whichever
 * source is current.
 */
using System.Threading;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ToolDialogs;

public class PlatformDetectorBusyContent : ViewModelBase
{
    private CommandBase _cancelCommand;

    public CancellationTokenSource CancelationSource { get; private set; }

    public void StartNew() => this.CancelationSource = new CancellationTokenSource();

    public CommandBase CancelCommand => this._cancelCommand ??
                                        (this._cancelCommand =
                                            new DelegateCommand(this.CancelExecute, "CancelCommand"));

    private void CancelExecute(object parameter) => this.CancelationSource.Cancel();
}
