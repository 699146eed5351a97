/*
 * Combines change notification with FluentValidation: every ordinary property-change notification
 * re-runs the validator for that one property and records its messages. WPF reads those messages
 * through INotifyDataErrorInfo. The derived class supplies the validator and must pass itself as
 * the type argument, because validation runs against this instance cast to that type. Each update
 * raises ErrorsChanged, then refreshes the summary properties through a notification path that
 * skips validation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using FluentValidation;

namespace Brimeto.Rw.Wpf.Core.ViewModels;

/// <summary>
/// Validatable ViewModel using FluentValidation
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class ValidatableViewModelBase<T> : ViewModelBase, INotifyDataErrorInfo
	where T : ViewModelBase
{
	#region Validation

	/// <summary>
	/// Validator 
	/// </summary>
	/// <returns></returns>
	protected abstract IValidator<T> Validator();

	/// <summary>
	/// Maps a property name to its messages; a property without errors has no entry, so the number
	/// of keys decides HasErrors.
	/// </summary>
	private readonly Dictionary<string, string[]> _errors = new();
	private IValidator<T>? _validator;

	/// <inheritdoc />
	protected override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
	{
		base.OnPropertyChanged(propertyName);
		// Validation follows the notification, so a bound view sees the new value first and its
		// errors after.
		ValidateProperty(propertyName);
	}

	/// <inheritdoc />
	[Obsolete("use 'nameof(this.Property)' instead of expressions '() => this.Property'")]
	protected override void OnPropertyChanged<TProp>(Expression<Func<TProp>> propertyExpression)
	{
		ArgumentNullException.ThrowIfNull(propertyExpression);

		if (propertyExpression.Body is not MemberExpression mex)
			throw new ArgumentException($"{nameof(propertyExpression)} should represent access to a member");

		var propName = mex.Member.Name;

		base.OnPropertyChanged(propName);
		ValidateProperty(propName);
	}

	/// <summary>
	/// Called when while property is changing in order to avoid recursion from <see cref="ValidateProperty"/>
	/// </summary>
	/// <param name="propertyName">Name of the property.</param>
	protected void OnPropertyChangedWithoutValidation([CallerMemberName] string? propertyName = null)
	{
		base.OnPropertyChanged(propertyName);
	}

	/// <summary>
	/// Validates all properties. 
	///  Forces <see cref="ErrorsChanged"/> event even when there are no errors.
	/// </summary>
	public void ValidateAll()
	{
		var (validator, model) = GetValidatorAndInstance();

		var validationResult = validator.Validate(model);

		// Starting from an empty map means properties that are now valid simply drop out of the
		// results.
		var previousKeys = _errors.Keys.ToList();
		_errors.Clear();

		// Errors grouped by properties
		foreach (var group in validationResult.Errors.GroupBy(k => k.PropertyName, e => e.ErrorMessage))
		{
			_errors[group.Key] = group.ToArray();
			RaiseErrorsChanged(group.Key);
		}
		foreach (var key in previousKeys.Where(k => !_errors.ContainsKey(k)))
			RaiseErrorsChanged(key);
		// Force event if no errors
		if (_errors.Count == 0)
			RaiseErrorsChanged(null);
	}

	/// <summary>
	/// Validates property using validator
	/// </summary>
	/// <param name="propertyName">Name of the property.</param>
	public void ValidateProperty(string? propertyName)
	{
		// skip validation for errors and calculated fields which depends on another properties
		if (propertyName is null or nameof(Errors) or nameof(HasErrors) or nameof(HasNoErrors))
			return;

		// Only the rules FluentValidation ties to this property name run, but the whole instance
		// is passed so those rules can read other properties.
		var (validator, model) = GetValidatorAndInstance();

		var validationResult = validator.Validate(model,
			x => x.IncludeProperties(propertyName));

		// The old entry is dropped first, so a property that has become valid keeps no stale
		// messages.
		_errors.Remove(propertyName); // .Remove() for non-existent key doesn't throw
		if (!validationResult.IsValid)
		{
			var errors = validationResult.Errors
				.Where(w => w.PropertyName == propertyName)
				.Select(s => s.ErrorMessage)
				.ToArray();

			_errors[propertyName] = errors;
		}

		// ErrorsChanged is raised on every call, even when the messages did not change.
		RaiseErrorsChanged(propertyName);
	}
	#endregion

	#region INotifyErrors
	/// <summary>
	/// Gets a value indicating whether this <see cref="ValidatableViewModelBase{T}"/> has errors.
	/// </summary>
	/// <value>
	///   <c>true</c> if has errors; otherwise, <c>false</c>.
	/// </value>
	public bool HasErrors => _errors.Count > 0;

	/// <summary>
	/// Gets a value indicating whether this <see cref="ValidatableViewModelBase{T}"/> has non errors.
	/// </summary>
	/// <value>
	///   <c>true</c> if has non errors; otherwise, <c>false</c>.
	/// </value>
	public bool HasNoErrors => _errors.Count == 0;

	/// <summary>
	/// Gets validation errors
	/// </summary>
	/// <value>
	/// Validation errors
	/// </value>
	public string Errors => string.Join(Environment.NewLine, _errors.OrderBy(o => o.Key).SelectMany(s => s.Value).Distinct());

	/// <summary>
	/// Occurs when the validation errors have changed for a property or for the entire entity.
	/// </summary>
	public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

	/// <summary>
	/// Gets the errors.
	/// </summary>
	/// <param name="propertyName">Name of the property.</param>
	/// <returns>Validation errors</returns>
	public IEnumerable GetErrors(string? propertyName)
	{
		// A null name, which under INotifyDataErrorInfo means the entity as a whole, returns an
		// empty array, and so does an unknown name.
		return propertyName != null && _errors.TryGetValue(propertyName, out var errs) ? errs : Array.Empty<string>();
	}
	#endregion

	private (IValidator<T>, T) GetValidatorAndInstance()
	{
		// The validator is created on first use and cached; a null result is not cached, so each
		// later call tries again and fails.
		var validator = _validator ?? (_validator = Validator());
		if (validator is null)
			throw new ApplicationException($"{nameof(IValidator)}<{typeof(T).Name}> not implemented?");

		// Example: class PersonViewModel : ValidatableViewModelBase<PersonViewModel> passes this
		// check, while any other type argument throws here on the first validation.
		if (this is not T model)
			throw new ApplicationException($"generic {nameof(T)} should be this typeof({GetType().Name})");

		return (validator, model);
	}

	private void RaiseErrorsChanged(string? propertyName)
	{
		ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
		// These notifications skip the overridden OnPropertyChanged, so the summary properties
		// never reach the validator. Errors joins messages ordered by property name, without
		// duplicates: Age [Must be positive, Required] and Name [Required] give just two lines.
		OnPropertyChangedWithoutValidation(nameof(Errors));
		OnPropertyChangedWithoutValidation(nameof(HasErrors));
		OnPropertyChangedWithoutValidation(nameof(HasNoErrors));
	}
}
