/*
 * Wraps a task so a binding can show its outcome; while the task runs, Result yields a fallback
 * value. When the task ends, notifications are raised for the properties tied to that outcome,
 * then for Status and IsBusy. A task already complete at construction is never monitored: its
 * completion callback runs at once inside the constructor and no notifications follow. Otherwise a
 * monitoring task awaits the original, swallows any failure, then notifies and runs the callback
 * once.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Brimeto.Rw.Wpf.Core.ViewModels;

public sealed class AsyncProperty<TResult> : INotifyPropertyChanged
{
	private readonly Task<TResult> _task;
	private readonly TResult _defaultResultWhileBusy;
	private readonly Task _monitoringTask;
	private Action<AsyncProperty<TResult>>? _completionCallback;

	public AsyncProperty(Task<TResult> task,
		TResult defaultResultWhileBusy = default!,
		Action<AsyncProperty<TResult>>? completionCallback = null)
	{
		_task = task ?? throw new ArgumentNullException(nameof(task));
		_defaultResultWhileBusy = defaultResultWhileBusy;

		if (task.IsCompleted)
		{
			completionCallback?.Invoke(this);
			_monitoringTask = Task.CompletedTask;
		}
		else
		{
			_completionCallback = completionCallback;
			_monitoringTask = MonitorTaskAsync();
		}
	}

	/// <summary>
	/// The factory is called at once in the constructor, so an exception it throws synchronously,
	/// before returning a task, escapes the constructor.
	/// </summary>
	public AsyncProperty(Func<Task<TResult>> asyncAction,
		TResult defaultResultWhileBusy = default!,
		Action<AsyncProperty<TResult>>? completionCallback = null)
	{
		ArgumentNullException.ThrowIfNull(asyncAction);

		_task = asyncAction();
		_defaultResultWhileBusy = defaultResultWhileBusy;

		if (_task.IsCompleted)
		{
			completionCallback?.Invoke(this);
			_monitoringTask = Task.CompletedTask;
		}
		else
		{
			_completionCallback = completionCallback;
			_monitoringTask = MonitorTaskAsync();
		}
	}

	public bool IsBusy => !_task.IsCompleted;
	public bool IsSuccessfullyCompleted => _task.Status == TaskStatus.RanToCompletion;
	/// <summary>
	/// Faulted and canceled tasks also yield the fallback value rather than throwing.
	/// </summary>
	public TResult Result => _task.Status == TaskStatus.RanToCompletion ? _task.Result : _defaultResultWhileBusy;
	public TaskStatus Status => _task.Status;
	public bool IsCanceled => _task.IsCanceled;
	public bool IsFaulted => _task.IsFaulted;
	/// <summary>
	/// Only the first inner exception of the task's AggregateException is exposed.
	/// </summary>
	public Exception? Exception => _task.Exception?.InnerException;
	public string? ExceptionMessage => Exception?.Message;

	private async Task MonitorTaskAsync()
	{
		try
		{
			// Awaiting captures the current synchronization context, so when the object is built
			// on the WPF UI thread, the notifications below are raised back on that thread.
			await _task;
		}
		catch
		{
			// ignored
		}
		finally
		{
			NotifyPropertiesChanged();
		}
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	private void NotifyPropertiesChanged()
	{
		// With no listener the notifications go nowhere, but the completion callback still runs.
		var propertyChanged = PropertyChanged ?? ((_, _) => { });

		var task = _task;

		if (task.IsFaulted)
		{
			propertyChanged(this, new PropertyChangedEventArgs(nameof(Exception)));
			propertyChanged(this, new PropertyChangedEventArgs(nameof(ExceptionMessage)));
			propertyChanged(this, new PropertyChangedEventArgs(nameof(IsFaulted)));
		}
		else if (task.IsCanceled)
		{
			propertyChanged(this, new PropertyChangedEventArgs(nameof(IsCanceled)));
		}
		else
		{
			propertyChanged(this, new PropertyChangedEventArgs(nameof(Result)));
			propertyChanged(this, new PropertyChangedEventArgs(nameof(IsSuccessfullyCompleted)));
		}

		propertyChanged(this, new PropertyChangedEventArgs(nameof(Status)));
		propertyChanged(this, new PropertyChangedEventArgs(nameof(IsBusy)));

		_completionCallback?.Invoke(this);
		_completionCallback = null;
	}
}
