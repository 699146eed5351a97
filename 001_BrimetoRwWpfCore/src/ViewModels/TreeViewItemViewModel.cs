/*
 * Base model for a tree entry: holds the header text and the selected, expanded and visibility
 * states, raising a change notification for each. It also defines ordering and equality by runtime
 * type and header. Selection is gated by CanBeSelected, which only derived types can set.
 */
using System;
using System.Windows;

namespace Brimeto.Rw.Wpf.Core.ViewModels;

/// <summary>
/// Base looses nodes view model
/// </summary>
public class TreeViewItemViewModel : 
	ViewModelBase,
	ITreeViewItemViewModel
{
	private bool _isSelected;
	private bool _isExpanded;
	private string _header;
	/// <summary>
	/// Starts as Visible, the Visibility enum's default value.
	/// </summary>
	private Visibility _visibility;
	private bool _canBeSelected = true;

	/// <summary>
	/// Initializes a new instance of the <see cref="TreeViewItemViewModel"/> class.
	/// </summary>
	/// <param name="header">The header.</param>
	public TreeViewItemViewModel(string header)
	{
		Header = header;
	}

	/// <summary>
	/// Gets or sets the header
	/// </summary>
	/// <value>
	/// The header
	/// </value>
	public string Header
	{
		get => _header;
		set
		{
			if(_header != value)
			{
				_header = value;
				OnPropertyChanged();
			}
		}
	}

	/// <summary>
	/// Gets or sets the selected
	/// </summary>
	/// <value>
	/// The selected
	/// </value>
	public bool IsSelected
	{
		get => _isSelected;
		set
		{
			// While CanBeSelected is false, any assignment is ignored.
			if (_isSelected != value && CanBeSelected)
			{
				_isSelected = value;
				OnPropertyChanged();
			}
		}
	}

	/// <summary>
	/// Wehter node can be selected
	/// </summary>
	public bool CanBeSelected
	{
		get => _canBeSelected;
		protected set
		{
			// Deselects while the flag still allows it.
			if (!value)
				IsSelected = false;

			// Notifies even when the value is unchanged.
			_canBeSelected = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="TreeViewItemViewModel"/> is expanded.
	/// </summary>
	/// <value>
	///   <c>true</c> if expanded; otherwise, <c>false</c>.
	/// </value>
	public bool IsExpanded
	{
		get => _isExpanded;
		set
		{
			if(_isExpanded != value)
			{
				_isExpanded = value;
				OnPropertyChanged();
			}
		}
	}

	/// <summary>
	/// Visibility of items
	/// </summary>
	public Visibility Visibility
	{
		get => _visibility;
		set
		{
			if(_visibility != value)
			{
				_visibility = value;
				OnPropertyChanged();
			}
		}
	}

	/// <inheritdoc />
	public int CompareTo(ITreeViewItemViewModel? other)
	{
		if (other is null)
			return 1;

		var thisType = GetType();
		var otherType = other.GetType();

		// Nodes of the same type sort by header under current-culture rules. Nodes of different
		// types sort ordinally by their full type names, which groups entries by type first.
		return thisType == otherType
			? string.Compare(Header, other.Header, StringComparison.CurrentCulture)
			: string.CompareOrdinal(thisType.ToString(), otherType.ToString());
	}

	/// <inheritdoc />
	public bool Equals(ITreeViewItemViewModel? other)
	{
		// Two nodes are equal when they have the same runtime type and the same header under a
		// current-culture, case-sensitive comparison; reference identity plays no part.
		return other != null && GetType() == other.GetType() &&
			string.Equals(Header, other.Header, StringComparison.CurrentCulture);
	}

	/// <inheritdoc />
	public override bool Equals(object? obj)
	{
		return Equals(obj as ITreeViewItemViewModel);
	}

	/// <inheritdoc />
	public override int GetHashCode()
	{
		return StringComparer.CurrentCulture.GetHashCode(Header);
	}

	/// <inheritdoc />
	public override string ToString()
	{
		// Example: an expanded, selected TreeViewNodeViewModel headed Root prints as +[x] Root
		// (TreeViewNodeViewModel).
		return $"{(IsExpanded ? "+" : "-")}{(IsSelected ? "[x]" : "[ ]")} {Header} ({GetType().Name})";
	}
}
