/*
 * Holds a train as an ordered list of wagons that only grows or shrinks at its end. The add, edit
 * and delete commands either open a wagon editor or drop the last wagon, then call Add, UpdateLast
 * or RemoveLast. Those three methods keep Wagons, LastWagon and WagonComposition in step:
 * LastWagon is always the final element, and the composition is rebuilt from the whole list, or
 * set to null once the list is empty. OK is enabled only while that composition is valid, and the
 * validator checks the name separately.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using FluentValidation;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.WagonEditor;

namespace Brimeto.Rw.Wpf.Core.Windows.WagonCompositionEditor;

public class WagonCompositionEditorViewModel : ValidatableViewModelBase<WagonCompositionEditorViewModel>
{
  private string _name;
  private WagonComposition _wagonComposition;
  private Wagon _lastWagon;
  private CommandBase _addWagonCommand;
  private CommandBase _editLastWagonCommand;
  private CommandBase _deleteLastWagonCommand;
  private CommandBase _okCommand;

  public WagonCompositionEditorViewModel(string name, string[] existingNames, params Wagon[] wagons)
  {
    // A null list of names becomes an empty array, so the uniqueness rule can always call Any on
    // it.
    ExistingNames = existingNames ?? [];
    Name = name;
    IsEditMode = !string.IsNullOrWhiteSpace(name);

    // An empty wagon array is allowed and leaves the train empty with LastWagon null; a null array
    // or any null element is rejected before anything is added.
    if (wagons == null || wagons.Any(a => a == null))
      throw new ArgumentNullException("wagons");

    Wagons = new ObservableCollection<Wagon>();
    if (wagons.Length > 0)
      Add(wagons);
  }

  public string[] ExistingNames { get; }

  public string Name
  {
    get => _name;
    set
    {
      if (_name == value) return;
      _name = value;
      OnPropertyChanged(nameof(Name));
    }
  }

  public bool IsEditMode { get; }

  public ObservableCollection<Wagon> Wagons { get; }

  /// <summary>
  /// There is no equality check, so every assignment raises notifications, including for the two
  /// flags derived from this property.
  /// </summary>
  public Wagon LastWagon
  {
    get => _lastWagon;
    set
    {
      _lastWagon = value;
      OnPropertyChanged(nameof(LastWagon));

      OnPropertyChanged(nameof(CanAddWagons));
      OnPropertyChanged(nameof(AreMoreWagonsRequired));
    }
  }

  /// <summary>
  /// The setter also notifies HasMultipleWagons, which reads Wagons.Count; every list change ends
  /// by setting this property, so that flag stays current.
  /// </summary>
  public WagonComposition WagonComposition
  {
    get => _wagonComposition;
    private set
    {
      _wagonComposition = value;
      OnPropertyChanged(nameof(WagonComposition));
      OnPropertyChanged(nameof(HasMultipleWagons));
    }
  }

  public bool CanAddWagons
  {
    // A push-only last wagon blocks any successor, and an empty train always accepts one.
    get { return LastWagon == null || !LastWagon.IsPushOnly; }
  }

  public bool AreMoreWagonsRequired
  {
    // More wagons are needed when the train is empty, or when its last wagon is pull-only or has
    // FrontIsSharedJacobsBogie set.
    get { return LastWagon == null || LastWagon.FrontIsSharedJacobsBogie || LastWagon.IsPullOnly; }
  }

  public bool HasMultipleWagons => Wagons.Count > 1;

  public CommandBase AddWagonCommand => _addWagonCommand ??=
    new DelegateCommand(AddWagonExecute, AddWagonCanExecute, nameof(AddWagonCommand))
      .ListenOn(this, vm => vm.CanAddWagons);

  private bool AddWagonCanExecute(object parameter)
  {
    return CanAddWagons;
  }

  private void AddWagonExecute(object parameter)
  {
    var owner = (Window)parameter;
    var last = LastWagon;
    // The current last wagon is the predecessor, and null is passed as the wagon to edit, so the
    // editor creates a new one.
    var vm = new WagonEditorViewModel(last, null);
    var d = new WagonEditorDialog(vm, owner);
    if (d.ShowDialog() != true) return;
    // After a confirmed dialog, a null wagon, or a pair that fails the compatibility check in
    // either direction, throws instead of being added.
    var wagon = vm.Wagon ?? throw new ApplicationException($"WagonEditorViewModel.Wagon is null with {nameof(d.DialogResult)}={d.DialogResult}");
    if (!wagon.IsValidSuccessorFor(last) || (last != null && !last.IsValidPredecessorFor(wagon)))
      throw new ApplicationException($"{last} <-!-> {wagon}");
    Add(wagon);
  }

  /// <summary>
  /// Appends the batch in order and makes its final wagon LastWagon; adding three wagons to two
  /// gives five, with LastWagon at index 4.
  /// </summary>
  private void Add(params Wagon[] wagons)
  {
    ArgumentNullException.ThrowIfNull(wagons);
    var n = wagons.Length;
    if (n == 0) throw new ArgumentException("nothing to add");
    foreach (var wagon in wagons) Wagons.Add(wagon);
    LastWagon = wagons[n - 1];
    WagonComposition = new WagonComposition(Wagons.ToArray());
  }

  public CommandBase EditLastWagonCommand => _editLastWagonCommand ??=
    new DelegateCommand(EditLastWagonExecute, EditLastWagonCanExecute, nameof(EditLastWagonCommand))
      .ListenOn(this, vm => vm.LastWagon);

  private bool EditLastWagonCanExecute(object parameter)
  {
    return LastWagon != null;
  }

  private void EditLastWagonExecute(object parameter)
  {
    var owner = (Window)parameter;
    // The command is enabled only while LastWagon is non-null, so n is at least 1. With three
    // wagons, index 2 is edited against index 1 as its predecessor.
    var n = Wagons.Count;
    var wagon = Wagons[n - 1];
    var predecessor = n >= 2 ? Wagons[n - 2] : null;
    var vm = new WagonEditorViewModel(predecessor, wagon);
    var d = new WagonEditorDialog(vm, owner);
    if (d.ShowDialog() != true) return;
    wagon = vm.Wagon ?? throw new ApplicationException($"WagonEditorViewModel.Wagon is null with {nameof(d.DialogResult)}={d.DialogResult}");
    if (!wagon.IsValidSuccessorFor(predecessor) || (predecessor != null && !predecessor.IsValidPredecessorFor(wagon)))
      throw new ApplicationException($"{predecessor} <-!-> {wagon}");
    UpdateLast(wagon);
  }

  private void UpdateLast(Wagon updatedLastWagon)
  {
    var n = Wagons.Count;
    if (n == 0) throw new InvalidOperationException("nothing to update");
    // The wagon is replaced in place at its index, so the list length stays the same.
    Wagons[n - 1] = updatedLastWagon ?? throw new ArgumentNullException(nameof(updatedLastWagon));
    LastWagon = updatedLastWagon;
    WagonComposition = new WagonComposition(Wagons.ToArray());
  }

  public CommandBase DeleteLastWagonCommand => _deleteLastWagonCommand ??=
    new DelegateCommand(_ => RemoveLast(), _ => LastWagon != null, nameof(DeleteLastWagonCommand))
      .ListenOn(this, vm => vm.LastWagon);

  private void RemoveLast()
  {
    var n = Wagons.Count;
    if (n == 0) throw new InvalidOperationException("nothing to remove");
    // With one wagon, n becomes 0, LastOrDefault returns null and the composition becomes null,
    // which disables OK.
    n--;
    Wagons.RemoveAt(n);
    LastWagon = Wagons.LastOrDefault();
    WagonComposition = n > 0 ? new WagonComposition(Wagons.ToArray()) : null;
  }

  public CommandBase OkCommand => _okCommand ??= new DelegateCommand(OkExecute, OkCanExecute, nameof(OkCommand))
    .ListenOn(this, vm => vm.WagonComposition);

  private bool OkCanExecute(object parameter)
  {
    return WagonComposition != null && WagonComposition.IsValid;
  }

  private void OkExecute(object parameter)
  {
    var d = (Window)parameter;
    // Setting DialogResult on the modal owner window closes it and makes ShowDialog return true.
    d.DialogResult = true;
  }

  protected override IValidator<WagonCompositionEditorViewModel> Validator()
  {
    var validator = new InlineValidator<WagonCompositionEditorViewModel>
    {
      v => v.RuleFor(x => x.HasErrors).Must(err => !err),
      v => v.RuleFor(vm => vm.Name).Must(name => !string.IsNullOrWhiteSpace(name)).Must(FileUtils.IsValidFilename)
        .WithMessage("Invalid name"),
      v => v.RuleFor(vm => vm.Name)
        .Must((vm, name) => !vm.ExistingNames.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase)))
        .WithMessage("Already exists")
    };
    return validator;
  }
}
