/*
 * Keeps a list of asynchronous handlers and awaits them one after another when the event is
 * raised. Synchronous handlers join the same list through a wrapper. The + and - operators rebuild
 * the handler arrays under a lock and return the same instance, so the event object must exist
 * before the first subscription. Raising reads the current array without locking. Arrays are
 * replaced, never changed in place, so a raise already in progress keeps the handler set it
 * started with.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Brimeto.Rw.Wpf.Core.ViewModels;

public sealed class AsyncEvent<TEventArgs> where TEventArgs : EventArgs
{
	private readonly object _lock = new();
	private AsyncEventHandler<TEventArgs>[] _invocationList = [];
	private SynchronousEventHandlerWrapper[] _synchronousRefs = [];

	/// <summary>
	/// Each handler is awaited before the next one starts, and an exception from one handler stops
	/// the rest.
	/// </summary>
	public async ValueTask InvokeAsync(object sender, TEventArgs args)
	{
		var invocationList = _invocationList;
		foreach (var callback in invocationList)
			await callback(sender, args);
	}

	public static AsyncEvent<TEventArgs>? operator +(AsyncEvent<TEventArgs>? e,
		AsyncEventHandler<TEventArgs>? callback)
	{
		if (callback is null)
			return e;

		if (e is null)
			throw new InvalidOperationException("Create AsyncEvent explicitely to ensure thread-saftey");

		lock (e._lock)
		{
			e._invocationList = e._invocationList.Append(callback).ToArray();
			return e;
		}
	}

	public static AsyncEvent<TEventArgs>? operator -(AsyncEvent<TEventArgs>? e,
		AsyncEventHandler<TEventArgs>? callback)
	{
		if (callback is null || e is null)
			return e;

		lock (e._lock)
		{
			// Removes every entry equal to the callback, so a handler added twice disappears with
			// one removal.
			e._invocationList = e._invocationList.Where(x => x != callback).ToArray();
			return e;
		}
	}

	public static AsyncEvent<TEventArgs>? operator +(AsyncEvent<TEventArgs>? e, EventHandler<TEventArgs>? callback)
	{
		if (callback is null)
			return e;

		if (e is null)
			throw new InvalidOperationException("Create AsyncEvent explicitely to ensure thread-saftey");

		// A synchronous handler is recorded twice: its wrapper's method goes into the invocation
		// list, and the wrapper itself is kept so the - operator can find it again by the original
		// delegate.
		var wrapper = new SynchronousEventHandlerWrapper(callback);

		lock (e._lock)
		{
			e._invocationList = e._invocationList.Append(wrapper.CallbackAsync).ToArray();
			e._synchronousRefs = e._synchronousRefs.Append(wrapper).ToArray();
		}

		return e;
	}

	public static AsyncEvent<TEventArgs>? operator -(AsyncEvent<TEventArgs>? e, EventHandler<TEventArgs>? callback)
	{
		if (callback is null || e is null)
			return e;

		lock (e._lock)
		{
			var wrapper = e._synchronousRefs.FirstOrDefault(x => x.Callback == callback);
			if (wrapper == null)
				return e;

			e._synchronousRefs = e._synchronousRefs.Where(x => !ReferenceEquals(x, wrapper)).ToArray();
			e._invocationList = e._invocationList.Where(w => w != new AsyncEventHandler<TEventArgs>(wrapper.CallbackAsync))
				.ToArray();
			return e;
		}
	}

	private sealed record SynchronousEventHandlerWrapper(EventHandler<TEventArgs> Callback)
	{
		public ValueTask CallbackAsync(object sender, TEventArgs args)
		{
			Callback(sender, args);
			return ValueTask.CompletedTask;
		}
	}
}
