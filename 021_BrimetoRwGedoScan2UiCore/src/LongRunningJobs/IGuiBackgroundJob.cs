/*
 * Bindable UI state of a background job: running and pending flags, integer progress and a cancel
 * command.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;

public interface IGuiBackgroundJob : INotifyPropertyChanged
{
    bool IsRunning { get; }
    bool IsPending { get; }

    int Progress { get; }

    ICommand CancelCommand { get; }
}
