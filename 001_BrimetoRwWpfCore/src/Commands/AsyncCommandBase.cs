/*
 * Base of the asynchronous commands. Executing starts ExecuteAsync with a fresh cancellation token;
 * IsBusy is set while it runs (and re-queries CanExecute), Cancel signals the token and
 * CancelAndWaitAsync also waits for the run to end. A cancelled run is logged, not reported; any
 * other failure is logged and passed on to the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Brimeto.Rw.Wpf.Core.Commands;

public abstract class AsyncCommandBase : CommandBase, ICancellableCommand
{
    private CancellationTokenSource _cts;
    private Task _runningTask = Task.CompletedTask;
    private bool _isBusy;
    private ICommand _cancelCommand;

    protected AsyncCommandBase(string name = null)
        : base(name)
    {
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (_isBusy == value)
            {
                return;
            }

            _isBusy = value;
            OnPropertyChanged();
            RaiseCanExecuteChanged();
            (_cancelCommand as CommandBase)?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>The source of the running execution's token; null while idle.</summary>
    protected CancellationTokenSource CancellationTokenSource => _cts;

    public bool IsCancellationRequested => _cts?.IsCancellationRequested ?? false;

    public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(_ => Cancel(), _ => IsBusy && !IsCancellationRequested, nameof(CancelCommand));

    protected abstract Task ExecuteAsync(object parameter, CancellationToken ct);

    /// <summary>
    /// Awaits the run, so a failure reaches the dispatcher's unhandled-exception handling.
    /// </summary>
    protected sealed override async void DoExecute(object parameter)
    {
        var task = RunAsync(parameter);
        _runningTask = task;
        await task;
    }

    private async Task RunAsync(object parameter)
    {
        using var cts = new CancellationTokenSource();
        _cts = cts;
        IsBusy = true;
        try
        {
            await ExecuteAsync(parameter, cts.Token);
        }
        catch (OperationCanceledException)
        {
            Logger.Info(Name + " cancelled");
        }
        catch (Exception ex)
        {
            Logger.Error(Name + " failed", ex);
            throw;
        }
        finally
        {
            _cts = null;
            IsBusy = false;
        }
    }

    public void Cancel()
    {
        try
        {
            _cts?.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // The run ended meanwhile.
        }

        RaiseCanExecuteChanged();
        (_cancelCommand as CommandBase)?.RaiseCanExecuteChanged();
    }

    public async Task CancelAndWaitAsync(int millisecondsTimeout = 2000)
    {
        Cancel();
        try
        {
            await Task.WhenAny(_runningTask, Task.Delay(millisecondsTimeout));
        }
        catch (Exception ex)
        {
            Logger.Warn(Name + " ended with an error while cancelling", ex);
        }
    }

    public new AsyncCommandBase ListenOn<TVm, TProp>(TVm viewModel, Expression<Func<TVm, TProp>> property)
    {
        base.ListenOn(viewModel, property);
        return this;
    }

    public new AsyncCommandBase ListenOnValidationErrors(INotifyDataErrorInfo viewModel)
    {
        base.ListenOnValidationErrors(viewModel);
        return this;
    }
}
