/*
 * Async command that hands its work to a supplied function taking the command parameter and a
 * cancellation token, with an optional predicate for availability. ExecuteAsync passes the
 * parameter and token it receives straight to that function and returns its task. The command name
 * defaults to the creating member's name through CallerMemberName.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.Rw.Wpf.Core.Commands;

/// <summary>
/// DelegateCommand which supports asynchronous execution.
/// </summary>
public class DelegateAsyncCommand : AsyncCommandBase
{
    private readonly Func<object, CancellationToken, Task> _executeAsync;
    private readonly Predicate<object> _canExecute;

    public DelegateAsyncCommand(Func<object, CancellationToken, Task> executeAsync, [CallerMemberName] string commandName = null)
        : this(executeAsync, null, commandName)
    {
    }

    public DelegateAsyncCommand(Func<object, CancellationToken, Task> executeAsync, Predicate<object> canExecute, [CallerMemberName] string commandName = null)
        : base(commandName)
    {
        _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
        _canExecute = canExecute;
    }

    [DebuggerStepThrough]
    public override bool CanExecute(object parameter)
    {
        // Also returns false while IsBusy, whatever the predicate says, so the command cannot
        // start again until the current run ends.
        return (_canExecute == null || _canExecute(parameter)) && !IsBusy;
    }

    protected override Task ExecuteAsync(object parameter, CancellationToken ct)
    {
        return _executeAsync(parameter, ct);
    }
}
