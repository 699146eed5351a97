/*
 * Wraps one imported raw measurement so the user can pick a short calibration track for it and see
 * how many of its synchronization points that track shares. The constructor copies the short
 * tracks from a shared collection and keeps them in step through its change events, and it picks a
 * default track whenever none is assigned yet. Setting AssignedTrack recomputes the matching
 * points, which in turn raises notifications for the count and percentage bindings. Validation
 * runs once at construction through the validator returned by Validator().
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Validation;
using Brimeto.Rw.Wpf.Core.ViewModels;
using FluentValidation;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Measurements
{
    public class ImportCalibrationMeasurementViewModel : ValidatableViewModelBase<ImportCalibrationMeasurementViewModel>
    {
        private CalibrationTrackViewModel _assignedTrack;
        /// <summary>
        /// Null until a track is first assigned; the MatchingSyncPoints getter turns that into an
        /// empty array.
        /// </summary>
        private string[] _matchingSyncPoints;

        public ImportCalibrationMeasurementViewModel(RawDataImportEntryViewModel rawData,
            ObservableCollection<CalibrationTrackViewModel> tracks)
        {
            RawData = rawData ?? throw new ArgumentNullException(nameof(rawData));
            ArgumentNullException.ThrowIfNull(tracks);

            // FilterShortTracks is a lazy iterator, so the tracks are read here, during the loop
            // below.
            var shortTracks = FilterShortTracks(tracks);
            ShortTracks = [];
            foreach (var track in shortTracks)
                ShortTracks.Add(track);
            // Keeps ShortTracks in step with later changes to the shared collection; the handler
            // also assigns a default track.
            tracks.CollectionChanged += TracksOnCollectionChanged;

            SyncPointNos = ExtractSyncPoints(rawData);

            // Runs last, so the validator sees the fully initialised sync points and short tracks.
            ValidateAll();
        }

        // bound to view:

        public RawDataImportEntryViewModel RawData { get; }

        public ObservableCollection<CalibrationTrackViewModel> ShortTracks { get; }

        public string MeasurementName => RawData.UniqueMeasurementName;

        public string[] SyncPointNos { get; }

        public TrolleyData TrolleyData => RawData.Measurement.TrolleyData;

        public ScanGeometry ScanGeometry => RawData.Measurement.Scanner;

        public CalibrationTrackViewModel AssignedTrack
        {
            get => _assignedTrack;
            set
            {
                if (_assignedTrack != value)
                {
                    _assignedTrack = value;
                    OnPropertyChanged(nameof(AssignedTrack));
                    // A null track gives an empty array; otherwise the result is the points shared
                    // between the track data and this measurement's synchronization items.
                    MatchingSyncPoints = ExtractCommonSyncPoints(TrolleyData, value).ToArray();
                }
            }
        }

        public string[] MatchingSyncPoints
        {
            get => _matchingSyncPoints ?? [];
            set
            {
                // This is a reference comparison, and ToArray always creates a new array, so every
                // track change raises all three notifications.
                if (_matchingSyncPoints != value)
                {
                    _matchingSyncPoints = value;
                    OnPropertyChanged(nameof(MatchingSyncPoints));
                    OnPropertyChanged(nameof(MatchingSyncPointCount));
                    OnPropertyChanged(nameof(MatchingSyncPointsPercent));
                }
            }
        }

        public int SyncPointCount => SyncPointNos.Length;

        public int MatchingSyncPointCount => MatchingSyncPoints.Length;

        /// <summary>
        /// Computed in double, for example 3 of 4 points gives 75.0; with no sync points the result
        /// is NaN, not an exception.
        /// </summary>
        public double MatchingSyncPointsPercent => 100.0 * MatchingSyncPointCount / SyncPointCount;


        protected override IValidator<ImportCalibrationMeasurementViewModel> Validator()
        {
            return new CalibrationMeasurementValidator();
        }

        private void TracksOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no OldItems, so the whole list is cleared here instead of item by
            // item.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                ShortTracks.Clear();
            if (e.OldItems != null)
            {
                foreach (var track in e.OldItems.Cast<CalibrationTrackViewModel>())
                    ShortTracks.Remove(track);
            }
            if (e.NewItems != null)
            {
                var newTracks = e.NewItems.Cast<CalibrationTrackViewModel>();
                var newShortTracks = FilterShortTracks(newTracks);
                foreach (var track in newShortTracks)
                    ShortTracks.Add(track);
            }
            // default track assignment:
            if (AssignedTrack == null)
            {
                // Picks the first short track whose shared points cover every sync point of the
                // measurement; if none qualifies the result stays null.
                AssignedTrack = ShortTracks.FirstOrDefault(f => ExtractCommonSyncPoints(TrolleyData, f).Count() == SyncPointCount);
            }
        }

        private IEnumerable<CalibrationTrackViewModel> FilterShortTracks(
            IEnumerable<CalibrationTrackViewModel> all)
        {
            foreach (var track in all)
            {
                // The bound is inclusive, so a track of exactly 15.0 counts as short.
                if (track.Length <= 15.0)
                    yield return track;
            }
        }

        private static string[] ExtractSyncPoints(RawDataImportEntryViewModel raw)
        {
            var measurement = raw.Measurement;
            // Returns null, not an empty array, when the measurement or its trolley data is
            // missing.
            if (measurement == null) return null;
            var trolleyData = measurement.TrolleyData;
            if (trolleyData == null)
                return null;
            return trolleyData.Items.OfType<TrolleySynchronizationPoint>().Select(s => s.PointNumber).ToArray();
        }

        private static IEnumerable<string> ExtractCommonSyncPoints(TrolleyData data, CalibrationTrackViewModel assigned)
        {
            if (assigned == null) return [];
            return assigned.Data.GetCommonSynchronizationPointsOrdered(data.SynchronizationItems);
        }
    }
}
