/*
 * Modal window that asks for one number in a unit. The constructors that take an owner look up the
 * title and message keys with Localizer, then give the view model no extra rule, an inclusive
 * min/max range, or a validator supplied by the caller. Value passes straight through to the view
 * model, so callers set it before ShowDialog and read it after a true result.
 */
using System;
using System.Windows;
using FluentValidation;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.Wpf.Core.Windows.ValueInputDialog;

public partial class ValueInputDialog : Window
{
  public ValueInputDialog()
  {
    InitializeComponent();
    DataContext = new ValueInputViewModel();
  }

  public ValueInputDialog(Window owner, UnitType type, string titleKey, string messageKey)
  {
    InitializeComponent();
    Owner = owner;
    var title = Localizer.Get(titleKey);
    var message = Localizer.Get(messageKey);
    DataContext = new ValueInputViewModel(type, title, message);
  }

  public ValueInputDialog(Window owner, UnitType type, string titleKey, string messageKey, double minValue, double maxValue)
  {
    InitializeComponent();
    Owner = owner;
    var title = Localizer.Get(titleKey);
    var message = Localizer.Get(messageKey);
    DataContext = new ValueInputViewModel(type, title, message, new ValueInputRangeValidator(minValue, maxValue));
  }

  public ValueInputDialog(Window owner, UnitType type, string titleKey, string messageKey, IValidator<ValueInputViewModel> validator)
  {
    InitializeComponent();
    Owner = owner;
    var title = Localizer.Get(titleKey);
    var message = Localizer.Get(messageKey);
    DataContext = new ValueInputViewModel(type, title, message, validator);
  }

  public double Value
  {
    get
    {
      // Throws if DataContext has been replaced by something other than a ValueInputViewModel.
      var vm = DataContext as ValueInputViewModel ?? throw new InvalidOperationException();
      return vm.Value;
    }
    set
    {
      var vm = DataContext as ValueInputViewModel ?? throw new InvalidOperationException();
      vm.Value = value;
    }
  }

  private void OkButton_Click(object sender, RoutedEventArgs e)
  {
    // The bound command's execute step does nothing, so this handler closes the window, and the
    // command only enables or disables the button.
    DialogResult = true;
  }

  private void OnContentRendered(object sender, EventArgs e)
  {
    // Once the window is first rendered, the field gets focus with its text selected, so typing
    // replaces the preset value.
    TextBoxWithUnit.FocusAndSelectAll();
  }
}
