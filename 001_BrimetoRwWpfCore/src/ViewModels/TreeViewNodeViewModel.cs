/*
 * Provides tree nodes that own an observable list of child entries, in an untyped form and in a
 * form whose children all share one type. Both subscribe to their own child list in the
 * constructor and clear the selection of any child reported as leaving it. Each node implements
 * IEnumerable and has an Add method, so children can be given with collection-initializer syntax.
 * The wrapper methods forward to the child list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Brimeto.Rw.Wpf.Core.ViewModels;

/// <summary>
/// Node view model
/// </summary>
public class TreeViewNodeViewModel : 
	TreeViewItemViewModel,
	IEnumerable<ITreeViewItemViewModel>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TreeViewNodeViewModel"/> class.
	/// </summary>
	/// <param name="header">The header.</param>
	public TreeViewNodeViewModel(string header)
		: base(header)
	{
		Nodes = new ObservableCollectionEx<ITreeViewItemViewModel>();
		// Subscribed once here; Nodes has no setter, so the list is never replaced and the handler
		// stays attached for the node's life.
		Nodes.CollectionChanged += NodesOnCollectionChanged;
	}

	/// <summary>
	/// Runs for every change; additions and resets carry no old items, so only entries reported as
	/// leaving are touched.
	/// </summary>
	private void NodesOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		// If we remove an item we set it's IsSelected to false just to make sure
		// that there is no any residual selection
		if (e.OldItems != null)
			foreach (var oldItem in e.OldItems)
				((ITreeViewItemViewModel)oldItem).IsSelected = false;
	}

	/// <summary>
	/// Gets or sets the nodes.
	/// </summary>
	/// <value>
	/// The nodes.
	/// </value>
	public ObservableCollectionEx<ITreeViewItemViewModel> Nodes { get; }

	/// <summary>
	/// Determines whether the specified header contains header.
	/// </summary>
	/// <param name="header">The header.</param>
	/// <returns>
	///   <c>true</c> if the specified header contains header; otherwise, <c>false</c>.
	/// </returns>
	public bool ContainsHeader(string header)
	{
		// Header matching here ignores case, while node equality is case-sensitive. So a header
		// that differs only in case is found here, yet Contains with a new node carrying that
		// header returns false.
		return Nodes.Any(a => string.Equals(a.Header, header, System.StringComparison.CurrentCultureIgnoreCase));
	}

	#region IEnumerable

	/// <summary>
	/// Returns an enumerator that iterates through the collection.
	/// </summary>
	/// <returns>
	/// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
	/// </returns>
	public IEnumerator<ITreeViewItemViewModel> GetEnumerator()
	{
		return Nodes.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return Nodes.GetEnumerator();
	}

	#endregion

	#region Wrapping collection functions

	/// <summary>
	/// Adds the specified item.
	/// </summary>
	/// <param name="item">The item.</param>
	public void Add(ITreeViewItemViewModel item)
	{
		Nodes.Add(item);
	}

	/// <summary>
	/// Removes the specified item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <returns></returns>
	public bool Remove(ITreeViewItemViewModel item)
	{
		// Matching uses the nodes' Equals, so any child of the same runtime type with the same
		// header counts, and the first such child is removed.
		return Nodes.Remove(item);
	}

	/// <summary>
	/// Clears the items.
	/// </summary>
	public void Clear()
	{
		Nodes.Clear();
	}

	/// <summary>
	/// Containses the specified item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <returns></returns>
	public bool Contains(ITreeViewItemViewModel item)
	{
		// Like Remove, returns true for any child of the same type and header, not only this
		// instance.
		return Nodes.Contains(item);
	}

	#endregion
}

/// <summary>
/// Typified node of TreeView.
/// </summary>
/// <typeparam name="T"></typeparam>
public class TreeViewNodeViewModel<T> : 
	TreeViewItemViewModel,
	IEnumerable<T>
	where T : ITreeViewItemViewModel
{

	/// <summary>
	/// Initializes a new instance of the <see cref="TreeViewNodeViewModel{T}"/> class.
	/// </summary>
	/// <param name="header">The header.</param>
	public TreeViewNodeViewModel(string header)
		: base(header)
	{
		// Same wiring as the untyped node: the handler is attached once and deselects children
		// that leave the list.
		Nodes = new ObservableCollectionEx<T>();
		Nodes.CollectionChanged += NodesOnCollectionChanged;
	}

	/// <summary>
	/// The cast is valid because T is constrained to the tree item interface.
	/// </summary>
	private void NodesOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		// If we remove an item we set it's IsSelected to false just to make sure
		// that there is no any residual selection
		if (e.OldItems != null)
			foreach (var oldItem in e.OldItems)
				((ITreeViewItemViewModel)oldItem).IsSelected = false;
	}

	/// <summary>
	/// Gets or sets the nodes.
	/// </summary>
	/// <value>
	/// The nodes.
	/// </value>
	public ObservableCollectionEx<T> Nodes { get; }

	/// <summary>
	/// Determines whether the specified header contains header.
	/// </summary>
	/// <param name="header">The header.</param>
	/// <returns>
	///   <c>true</c> if the specified header contains header; otherwise, <c>false</c>.
	/// </returns>
	public bool ContainsHeader(string header)
	{
		// Case-insensitive under current-culture rules, as in the untyped node.
		return Nodes.Any(a => string.Equals(a.Header, header, System.StringComparison.CurrentCultureIgnoreCase));
	}

	#region IEnumerable

	/// <summary>
	/// Returns an enumerator that iterates through the collection.
	/// </summary>
	/// <returns>
	/// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
	/// </returns>
	public IEnumerator<T> GetEnumerator() => Nodes.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => Nodes.GetEnumerator();
	#endregion

	#region Wrapping collection functions

	/// <summary>
	/// Adds the specified item.
	/// </summary>
	/// <param name="item">The item.</param>
	public void Add(T item)
	{
		Nodes.Add(item);
	}

	/// <summary>
	/// Removes the specified item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <returns></returns>
	public bool Remove(T item)
	{
		// Matches by type and header through the nodes' Equals and removes the first match.
		return Nodes.Remove(item);
	}

	/// <summary>
	/// Clears the items.
	/// </summary>
	public void Clear()
	{
		Nodes.Clear();
	}

	/// <summary>
	/// Containses the specified item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <returns></returns>
	public bool Contains(T item)
	{
		return Nodes.Contains(item);
	}
	#endregion
}
