/*
 * Lets the user pick a saved wagon composition, create new ones through the composition editor and
 * delete existing ones, with each change written to ProfileService storage at once. The dialog
 * builds its own view model and binds to it. The view model loads the saved compositions and shows
 * them through a view sorted by name. Delete and OK are enabled only while a composition is
 * selected. OK just closes the dialog with a true result, so the caller reads the choice from
 * ViewModel.SelectedComposition.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.WagonCompositionEditor;
using Brimeto.Rw.Wpf.Core.Windows.WagonEditor;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic;

/// <summary>
/// Interaktionslogik für WagonsManagerDialog.xaml
/// </summary>
public partial class WagonsManagerDialog
{
    /// <summary>
    /// Leaves ViewModel null and sets no owner, so this constructor is only fit for the designer.
    /// </summary>
    [Obsolete("Designer only")]
    public WagonsManagerDialog()
    {
        InitializeComponent();
    }

    public WagonsManagerDialog(Window owner)
    {
        InitializeComponent();
        // A null owner falls back to the application's main window, so the dialog always gets a
        // parent window.
        Owner = owner ?? Application.Current.MainWindow;

        this.ViewModel = new();
        this.DataContext = this.ViewModel;
    }

    public WagonsManagerViewModel ViewModel { get; }
}

public class WagonsManagerViewModel : ViewModelBase
{
    public WagonsManagerViewModel()
    {
        var compositions = ProfileService.EnumerateWagonCompositions();
        this.Compositions = new(compositions);
        // The default view wraps this same collection, so later Add and Remove calls show up in
        // the list without rebuilding it.
        this.CompositionsView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.Compositions);
        
        // Sorting by name puts a newly added composition in its alphabetical place rather than at
        // the end.
        this.CompositionsView.SortDescriptions.Add(
            new System.ComponentModel.SortDescription(nameof(WagonComposition.Name),
                                                      System.ComponentModel.ListSortDirection.Ascending)
            );         
    }

    internal ObservableCollection<WagonComposition> Compositions { get; }
    public System.ComponentModel.ICollectionView CompositionsView { get; }

    private WagonComposition? _selectedComposition;
    public WagonComposition? SelectedComposition
    {
        get => _selectedComposition;
        set
        {
            // Raises the change even when the value is the same; the delete and OK commands listen
            // on this property to refresh their enabled state.
            _selectedComposition = value;
            OnPropertyChanged(nameof(SelectedComposition));
        }
    }



    #region Add command

    private CommandBase? _addCommand;
    public CommandBase AddCommand => _addCommand ?? (_addCommand = new DelegateCommand(AddExecute, AddCanExecute));

    private bool AddCanExecute(object parameter) => true;

    private void AddExecute(object parameter)
    {
        // The command parameter must be the owning Window; any other value throws on this cast.
        var window = (Window)parameter;
        // The names already in use are handed to the editor along with the owner window.
        string[] existingNames = Compositions.Select(s => s.Name).ToArray();
        var dlg = new WagonCompositionEditorDialog(window, existingNames);

        var result = dlg.ShowDialog();
        // A false or null result leaves both storage and the list untouched.
        if (!result.GetValueOrDefault()) return;

        var composition = dlg.GetWagonComposition();
        // The composition is saved before it joins the list, so a save that throws leaves the list
        // unchanged.
        ProfileService.SaveWagonComposition(composition);
        Compositions.Add(composition);
    }

    #endregion Add command

    #region DeleteCommand

    private CommandBase? _deleteCommand;
    public CommandBase DeleteCommand => _deleteCommand ?? (_deleteCommand =
        new DelegateCommand(DeleteExecute, DeleteCanExecute)
            .ListenOn(this, vm => vm.SelectedComposition));

    private bool DeleteCanExecute(object? parameter) => SelectedComposition is not null;

    private void DeleteExecute(object? parameter)
    {
        var compo = SelectedComposition;
        if(compo is null) return;

        // Storage is deleted first, so if that throws the entry stays visible.
        ProfileService.DeleteWagonComposition(compo);
        Compositions.Remove(compo);
    }

    #endregion DeleteCommand

    #region OkCommand

    private CommandBase? _okCommand;
    public CommandBase OkCommand => _okCommand ?? (_okCommand =
        new DelegateCommand(OkExecute, OkCanExecute)
            .ListenOn(this, vm => vm.SelectedComposition));

    private bool OkCanExecute(object? parameter) => SelectedComposition is not null;

    private void OkExecute(object? parameter)
    {
        // The same cast rule as AddExecute applies; setting DialogResult on the modally shown
        // window closes it.
        var window = (Window)parameter;
        window.DialogResult = true;
    }

    #endregion OkCommand
}
