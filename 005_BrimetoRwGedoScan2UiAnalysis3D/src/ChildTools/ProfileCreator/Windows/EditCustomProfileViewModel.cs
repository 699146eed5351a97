/*
 * Holds the editable station and thickness of a custom profile, checks them with
 * EditCustomProfileValidator, and turns them into a CustomProfileViewModel once no errors remain.
 */
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Windows
{
    public class EditCustomProfileViewModel : ValidatableViewModelBase<EditCustomProfileViewModel>
    {
        private Station? _chainage;
        private double _thickness;
        private CommandBase? _okCommand;

        public EditCustomProfileViewModel(BSplineTrack track)
        {
            Track = track;
            // A new profile starts with a thickness of 0.2 at the start of the track.
            Thickness = 0.2;
            Chainage = track.BeginStation;
        }

        public EditCustomProfileViewModel(BSplineTrack track, CustomProfileViewModel edit)
        {
            Track = track;
            Thickness = edit.Thickness;
            Chainage = edit.GlobalStation;
        }

        public BSplineTrack Track { get; }

        public Station? Chainage
        {
            get => _chainage;
            set
            {
                _chainage = value;
                OnPropertyChanged();
            }
        }

        public double Thickness
        {
            get => _thickness;
            set
            {
                _thickness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created on first use. Executing it does nothing; it only reports whether OK is allowed,
        /// which depends on HasErrors.
        /// </summary>
        public CommandBase OkCommand =>
            _okCommand ?? (_okCommand = new DelegateCommand(_ => { }, OkCanExecute, "OkCommand")
                {
                }.ListenOnValidationErrors(this));

        private bool OkCanExecute(object? parameter)
        {
            return !HasErrors;
        }

        /// <summary>
        /// Returns null while any error is present; otherwise the new profile is updated against
        /// the track before it is returned.
        /// </summary>
        public CustomProfileViewModel? CreateCustomProfile()
        {
            if (HasErrors)
                return null;

            var mode = new CustomProfileViewModel(Chainage.Value, Thickness);
            mode.Update(Track);
            return mode;
        }

        /// <summary>
        /// A new validator is built on every call.
        /// </summary>
        protected override FluentValidation.IValidator<EditCustomProfileViewModel> Validator()
        {
            return new EditCustomProfileValidator();
        }
    }
}
