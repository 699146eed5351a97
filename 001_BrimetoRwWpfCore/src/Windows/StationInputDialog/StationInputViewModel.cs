/*
 * Holds a station and the track it must lie on. Validation asks the track whether it contains the
 * station, and OkCommand is enabled only while there are no errors.
 */
using System;
using System.Windows.Input;
using FluentValidation;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.Wpf.Core.Windows.StationInputDialog
{
    public sealed class StationInputViewModel : ValidatableViewModelBase<StationInputViewModel>
    {
        private ICommand? _okCommand;
        private Station _value;

        public StationInputViewModel(string title, string message, BSplineTrack? track, Station initialValue)
        {
            Title = title;
            Message = message;
            // A null track throws despite the nullable parameter, so every built instance has a
            // track.
            Track = track ?? throw new ArgumentNullException(nameof(track));
            Value = initialValue;
        }

        public string Title { get; }
        public string Message { get; }
        
        public BSplineTrack? Track { get; }

        public Station Value
        {
            get => _value;
            set
            {
                // Has no equality check, so every assignment raises PropertyChanged, even when the
                // station is unchanged.
                _value = value;
                OnPropertyChanged();
            }
        }

        protected override IValidator<StationInputViewModel> Validator()
        {
            // A new validator is built on each call; the rule fails when Track.Contains returns
            // false for the station.
            var v = new InlineValidator<StationInputViewModel>();
					 v.RuleFor(vm => vm.Value)
                                          .Must((vm, s) => vm.Track?.Contains(s) ?? true);
            return v;
        }

        public ICommand OkCommand => _okCommand ?? (_okCommand = new DelegateCommand(
            _ => {}, 
            _ => !HasErrors, 
            nameof(OkCommand)).
            ListenOnValidationErrors(this));
    }
}
