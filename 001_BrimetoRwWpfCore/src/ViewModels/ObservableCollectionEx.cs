/*
 * Extends the observable collection so many items can be appended while listeners get one
 * notification instead of one per item. Items go straight into the inner list, which skips the
 * per-item events. One change event then follows, together with Count and indexer notifications.
 * Callers that change the inner list themselves can announce it with a reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;



namespace Brimeto.Rw.Wpf.Core.ViewModels;

/// <summary>
/// Allows bulk update on collections
/// </summary>
public class ObservableCollectionEx<T> : ObservableCollection<T>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ObservableCollectionEx{T}"/> class.
	/// </summary>
	public ObservableCollectionEx()
		: base() { }

	/// <summary>
	/// Initializes a new instance of the <see cref="ObservableCollectionEx{T}"/> class.
	/// </summary>
	/// <param name="list">The list.</param>
	public ObservableCollectionEx(List<T> list)
		: base(list) { }

	/// <summary>
	/// Initializes a new instance of the <see cref="ObservableCollectionEx{T}"/> class.
	/// </summary>
	/// <param name="collection">The collection.</param>
	public ObservableCollectionEx(IEnumerable<T> collection)
		: base(collection) { }

	/// <summary>
	/// Adds the range with a single notification.
	/// </summary>
	/// <param name="items">The items.</param>
	public void AddRangeBulkEvent(IEnumerable<T> items)
	{
		if (items == null)
			return;

		// Throws if a CollectionChanged handler is currently running and more than one listener is
		// attached, which blocks changes made from inside a notification.
		CheckReentrancy();
		var oldCount = Items.Count;
		// An IList argument is reused as the event's item list rather than copied; any other
		// sequence is enumerated once into a new list.
		IList<T> addedItems = items as IList<T>;
		if (addedItems != null)
		{
			foreach (T item in items)
				Items.Add(item);
		}
		else
		{
			addedItems = new List<T>();
			foreach (T item in items)
			{
				Items.Add(item);
				addedItems.Add(item);
			}
		}

		if (addedItems.Count == 0)
			return;

		// Example: with 3 existing items and 1 added, the event carries that item and a starting
		// index of 3; adding more than one item raises a reset instead.
		// single event for sender and count and individual items
		if (addedItems.Count == 1)
			RaiseBulkChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems[0], oldCount));
		else
			RaiseBulkResetEvent();
	}

	/// <summary>
	/// Raises the bulk changed event.
	/// </summary>
	/// <param name="args">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
	public void RaiseBulkChangedEvent(NotifyCollectionChangedEventArgs args)
	{
		//Actually this two lines is  the duplication OnCollectionChanged implementation
		OnPropertyChanged(new PropertyChangedEventArgs("Count"));
		OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
		// send event
		OnCollectionChanged(args);
	}

	/// <summary>
	/// Raises the bulk reset event.
	/// </summary>
	public void RaiseBulkResetEvent()
	{
		RaiseBulkChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}
}
