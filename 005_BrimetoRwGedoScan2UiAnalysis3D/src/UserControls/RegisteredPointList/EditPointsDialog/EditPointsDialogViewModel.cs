/*
 * Wraps each point chosen for editing in its own row view model and gates the Okay command on
 * validation. Any row's error change re-evaluates the command, which stays enabled only while no
 * row has errors. A row's new number is checked against the other rows' new numbers too, and a
 * changed number makes the other rows check theirs again. All rows share the apply-to-all
 * callback, which copies one code into every row.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.RegisteredPointList.EditPointsDialog
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using GedoScan2.Ui.Core.Analysis3D;
    using Wpf.Core.Commands;
    using Wpf.Core.ViewModels;

    public class EditPointsDialogViewModel : ViewModelBase
    {
        private CommandBase _okayCommand;

        public ObservableCollection<PointEditViewModel> EditablePoints { get; }

        public EditPointsDialogViewModel(IList<RegisteredPoint> points, IList<RegisteredPoint> pointsToEdit)
        {
            // Each row checks uniqueness and code choices against the full point list, and
            // uniqueness against the other rows. A row's constructor throws if its point carries a
            // code that no point in that list has.
            EditablePoints = new ObservableCollection<PointEditViewModel>(pointsToEdit.Select(p => new PointEditViewModel(p, points, ApplyCodeToAll)));
            foreach (var viewModel in EditablePoints)
            {
                viewModel.Rows = EditablePoints;
                viewModel.ErrorsChanged += OnErrorsChanged;
                viewModel.PropertyChanged += OnRowPropertyChanged;
            }
        }

        private void OnRowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(PointEditViewModel.PointNumber))
            {
                return;
            }

            foreach (var viewModel in EditablePoints.Where(v => v != sender))
            {
                viewModel.ValidateProperty(nameof(PointEditViewModel.PointNumber));
            }
        }

        private void OnErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            OkayCommand.RaiseCanExecuteChanged();
        }

        private void ApplyCodeToAll(string code)
        {
            foreach (var viewModel in EditablePoints)
            {
                viewModel.FeatureCode = code;
            }
        }

        public CommandBase OkayCommand => _okayCommand ?? (_okayCommand = new DelegateCommand(OkayExecute, OkayCanExecute, nameof(OkayCommand)));

        private bool OkayCanExecute(object parameter)
        {
            return EditablePoints.All(p => !p.HasErrors);
        }

        private void OkayExecute(object parameter)
        {
        }
    }
}
