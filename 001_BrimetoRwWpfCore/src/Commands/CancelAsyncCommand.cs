/*
 * Command that cancels every busy command in a given set, and is enabled only while none of them
 * has a cancellation request pending.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Rw.Wpf.Core.Commands;

public class CancelAsyncCommand : CommandBase
{
    private readonly IEnumerable<AsyncCommandBase> _cancellableCommands;

    public CancelAsyncCommand(IEnumerable<AsyncCommandBase> cancellableCommands)
    {
        _cancellableCommands = cancellableCommands;
    }

    public override bool CanExecute(object parameter)
    {
        // A null set leaves the command always enabled, and executing it then does nothing. The
        // set is enumerated anew on every call, so a lazy query sees its current contents.
        return _cancellableCommands == null || _cancellableCommands.All(a => !a.IsCancellationRequested);
    }

    protected override void DoExecute(object parameter)
    {
        if (_cancellableCommands == null)
        {
            return;
        }

        foreach (var cmd in _cancellableCommands.Where(w => w.IsBusy))
        {
            Logger.Info("Cancel " + (cmd.GetType().Name));
            cmd.Cancel();
        }

        // Makes bound controls query CanExecute again after the cancel requests.
        RaiseCanExecuteChanged();
    }
}
