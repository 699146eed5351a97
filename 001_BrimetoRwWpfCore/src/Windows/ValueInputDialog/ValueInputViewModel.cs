/*
 * View model for the value dialog. It holds the title, the message, a fixed unit type and the
 * entered value, and it checks them with whatever validator it was given. The parameterless
 * constructor defaults to Length with no text. The three-argument constructor substitutes
 * EmptyValidator, which has no rules, so those paths always supply a validator. OkCommand has no
 * action of its own; it is tied to validation errors so that its CanExecute, !HasErrors, disables
 * OK while a rule fails.
 */
using FluentValidation;
using System.Windows.Input;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.Wpf.Core.Windows.ValueInputDialog;

public class ValueInputViewModel : ValidatableViewModelBase<ValueInputViewModel>
{
  private readonly IValidator<ValueInputViewModel> _validator;
  private string _title;
  private string _message;
  private double _value;
  private ICommand _okCommand;

  public ValueInputViewModel() : this(UnitType.Length, null, null)
  {
  }

  public ValueInputViewModel(UnitType type, string title, string message) : this(type, title, message, new EmptyValidator())
  {
  }

  public ValueInputViewModel(UnitType type, string title, string message, IValidator<ValueInputViewModel> validator)
  {
    _validator = validator;
    UnitType = type;
    Title = title;
    Message = message;
  }

  public string Title
  {
    get => _title;
    set
    {
      if (_title == value) return;
      _title = value;
      OnPropertyChanged(nameof(Title));
    }
  }

  public string Message
  {
    get => _message;
    set
    {
      if (_message == value) return;
      _message = value;
      OnPropertyChanged(nameof(Message));
    }
  }

  public UnitType UnitType { get; }

  public double Value
  {
    get => _value;
    set
    {
      // There is no equality check, so every assignment raises a change notification.
      _value = value;
      OnPropertyChanged(nameof(Value));
    }
  }

  protected override IValidator<ValueInputViewModel> Validator() => _validator;

  public ICommand OkCommand => _okCommand ??=
    new DelegateCommand(_ => { }, OkCanExecute, nameof(OkCommand)).ListenOnValidationErrors(this);

  private bool OkCanExecute(object parameter) => !HasErrors;

  private class EmptyValidator : AbstractValidator<ValueInputViewModel>
  {
  }
}

/// <summary>
/// Sets a fixed sample title, message and value, and inherits the Length unit and the empty
/// validator from the base default constructor.
/// </summary>
internal class DesignTimeViewModel : ValueInputViewModel
{
  public DesignTimeViewModel()
  {
    Title = "Design Title";
    Message = "Hey user, go go gadgeto? I'm typing a really long question here, because we're not on the pony stable.";
    Value = 1234.5678;
  }
}
