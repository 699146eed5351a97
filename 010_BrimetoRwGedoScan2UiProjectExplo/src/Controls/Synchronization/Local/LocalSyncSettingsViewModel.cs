/*
 * Holds the settings for building a track locally from trolley odometer data. These are a
 * reference gauge and a base cant, both stored in the shared application settings rather than in
 * this object. FluentValidation checks that both lie strictly between 0 and 10 and that the gauge
 * is below the base cant. TryCreateTrackWithSyncPoints builds a track only when validation passes.
 */
using System;
using FluentValidation;
using FluentValidation.Results;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Local
{
    public class LocalSyncSettingsViewModel : ValidatableViewModelBase<LocalSyncSettingsViewModel>, ISynchronizationSettings
    {
        private class SynchronizationSettingsLocalValidator : AbstractValidator<LocalSyncSettingsViewModel>
        {
            public SynchronizationSettingsLocalValidator()
            {
                // Example: gauge 1.435 with base cant 1.5 passes; swapping them fails both rules.
                RuleFor(vm => vm.ReferenceGauge).GreaterThan(0).LessThan(10).WithMessage("Reference gauge must be less than base cant.").LessThan(vm => vm.CantBase);
                RuleFor(vm => vm.CantBase).GreaterThan(0).LessThan(10).GreaterThan(vm => vm.ReferenceGauge).WithMessage("Base cant must be greater than reference gauge.");
            }
        }
        
        public LocalSyncSettingsViewModel(TrolleyData trolleyData)
        {
            TrolleyData = trolleyData;
            // Runs validation at once, because the stored values may already break the rules
            // before any edit.
            ValidateAll();
        }

        public SynchronizationMode Mode => SynchronizationMode.Local;

        public event EventHandler SettingsHaveChanged;

        public BSplineTrackWithSyncPoints TryCreateTrackWithSyncPoints()
        {
            // Returns null rather than building a track from invalid values.
            if (HasErrors)
                return null;

            return SynchronizationTrackService.CreateLocalOdometerTrack(TrolleyData, ReferenceGauge, CantBase);
        }

        public string TrackName => null; // Not used for changing track name.

        public TrolleyData TrolleyData { get; }

        public double ReferenceGauge
        {
            // Reads the application-wide setting, so every instance shares and keeps this value.
            get => WpfCoreSettings.Default.ReferenceGauge;
            set
            {
                WpfCoreSettings.Default.ReferenceGauge = value;
                OnPropertyChanged(nameof(ReferenceGauge));
                // Both properties are notified because the rules compare them, so one change can
                // alter whether the other is valid.
                OnPropertyChanged(nameof(CantBase));
                SettingsHaveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public double CantBase
        {
            get => WpfCoreSettings.Default.CantBase;
            set
            {
                WpfCoreSettings.Default.CantBase = value;
                OnPropertyChanged(nameof(CantBase));
                // Same pairing as for ReferenceGauge, so the cross-field rule is rechecked from
                // either side.
                OnPropertyChanged(nameof(ReferenceGauge));
                SettingsHaveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override IValidator<LocalSyncSettingsViewModel> Validator()
        {
            return new SynchronizationSettingsLocalValidator();
        }
    }
}
