/*
 * Base for bindable models: raises PropertyChanged with the calling member's name by default. It
 * also offers an obsolete expression-based overload and an empty load hook that derived models may
 * override.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Brimeto.Rw.Wpf.Core.ViewModels;

/// <summary>
/// Base ViewModel
/// </summary>
public class ViewModelBase : INotifyPropertyChanged
{
	/// <inheritdoc />
	public event PropertyChangedEventHandler? PropertyChanged;

	/// <inheritdoc />
	protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	/// <inheritdoc />
	[Obsolete("use 'nameof(this.Property)' instead of expressions '() => this.Property'")]
	protected virtual void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
	{
		// Only a plain member access such as () => Name is accepted; a computed body such as () =>
		// Count + 1 throws ArgumentException.
		if (propertyExpression.Body is not MemberExpression mex)
			throw new ArgumentException($"{nameof(propertyExpression)} should represent access to a member");

		var propName = mex.Member.Name;
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
	}

	/// <summary>
	/// Called when wpf OnLoaded event fired
	/// </summary>
	/// <param name="sender">The sender.</param>
	public virtual void OnLoaded(object sender)
	{
	}
}
