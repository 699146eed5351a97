/*
 * Collects the lateral and height offsets and two perpendicularity flags for deriving a parallel
 * track from an existing track. FluentValidation limits both offsets to the inclusive range -100
 * to 100, and the flags are not validated. The OK command validates everything and closes the
 * window passed as its parameter only when no errors remain. CreateParallelTrack refuses to run
 * while errors exist.
 */
using FluentValidation;
using System;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.OffsetTrack
{
    internal sealed class OffsetTrackSettingsViewModel : ValidatableViewModelBase<OffsetTrackSettingsViewModel>
    {
        private double _lateral = 0.0;
        private double _height = 0.0;
        private bool _perpendicularToCant = false;
        private bool _perpendicularToGradient = false;

        private CommandBase _okCommand;

        public double Lateral
        {
            get => _lateral;
            set
            {
                // Raises a change notification even when the value is unchanged.
                this._lateral = value;
                this.OnPropertyChanged("Lateral");
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                this._height = value;
                this.OnPropertyChanged("Height");
            }
        }

        public bool PerpendicularToCant
        {
            get => _perpendicularToCant;
            set
            {
                this._perpendicularToCant = value;
                this.OnPropertyChanged("PerpendicularToCant");
            }
        }

        public bool PerpendicularToGradient
        {
            get => _perpendicularToGradient;
            set
            {
                this._perpendicularToGradient = value;
                this.OnPropertyChanged("PerpendicularToGradient");
            }
        }

        /// <summary>
        /// Throws InvalidOperationException carrying the error text instead of building a track
        /// from out-of-range offsets. Otherwise, it passes all four values straight to
        /// CreateOffsetTrack.
        /// </summary>
        public BSplineTrack CreateParallelTrack(BSplineTrack originalTrack)
        {
            ArgumentNullException.ThrowIfNull(originalTrack);

            if (this.HasErrors)
            {
                throw new InvalidOperationException(Errors);
            }

            return originalTrack.CreateOffsetTrack(Lateral, Height, PerpendicularToCant, PerpendicularToGradient);
        }

        public ICommand OkCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new DelegateCommand(OkExecute, OkCanExecute).ListenOnValidationErrors(this);
                }

                return _okCommand;
            }
        }

        private bool OkCanExecute(object? parameter)
        {
            return !this.HasErrors;
        }

        private void OkExecute(object? parameter)
        {
            // The command parameter must be the hosting Window; any other object fails the cast.
            var window = (Window)parameter!;

            // Validates every property, not only edited ones, so untouched fields are also checked
            // before the window closes.
            ValidateAll();

            if (!HasErrors)
            {
                window.DialogResult = true;
            }
        }

        protected override IValidator<OffsetTrackSettingsViewModel> Validator()
        {
            var baseValidator = new InlineValidator<OffsetTrackSettingsViewModel>();

            // Bounds are inclusive, so -100 and 100 pass while 100.5 fails; the same holds for
            // Height.
            baseValidator.RuleFor(vm => vm.Lateral).InclusiveBetween(-100, 100);
            baseValidator.RuleFor(vm => vm.Height).InclusiveBetween(-100, 100);

            return baseValidator;
        }
    }
}
