/*
 * Adds an edit-mode flag to a tree node, raising a change notification only when the value
 * actually changes.
 */
using System.Runtime.CompilerServices;

namespace Brimeto.Rw.Wpf.Core.ViewModels;

public class EditableTreeViewNodeViewModel : TreeViewNodeViewModel
{
	private bool _isInEditMode;

	public EditableTreeViewNodeViewModel(string header) : base(header)
	{
	}

	public bool IsInEditMode
	{
		get => _isInEditMode;
		set
		{
			if(_isInEditMode != value)
			{
				_isInEditMode = value;
				OnPropertyChanged();
			}
		}
	}
}
