/*
 * Loads the single trolley recording from imported raw data, turns each pause end into an editable
 * region, and writes edits back. Every offset change rebuilds CurrentTrolleyData from the original
 * items, shifting odometers after each pause, and then raises TrolleyDataChanged. Saving writes
 * the trolley CSV with the new offsets but unshifted odometers. When IMU data exists, saving also
 * applies changed offsets to IMU pause points matched by index and writes the IMU metadata.
 * SetDataSet must run before saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing
{
    public class PauseEditorViewModel
    {
        /// <summary>
        /// Stays the source for every rebuild; edits never modify its trolley items, so repeated
        /// changes do not compound.
        /// </summary>
        private ImportedRawData _rawData;

        public ObservableCollection<MeasurementPauseViewModel> PauseRegions { get; }

        public TrolleyData CurrentTrolleyData { get; private set; }

        public event EventHandler<EventArgs> TrolleyDataChanged;

        public PauseEditorViewModel(ImportedRawData rawData)
            : this()
        {
            SetDataSet(rawData);
        }

        public PauseEditorViewModel()
        {
            PauseRegions = new ObservableCollection<MeasurementPauseViewModel>();
        }

        public void SetDataSet(ImportedRawData rawData)
        {
            _rawData = rawData ?? throw new ArgumentNullException(nameof(rawData));

            // Only one trolley CSV is supported; any other count throws, and the first trolley
            // data entry is used.
            if (rawData.TrolleyCsvFilenames.Length != 1)
                throw new ApplicationException();

            CurrentTrolleyData = rawData.TrolleyData.Values.First();
            FindPauseRegionsInTrolleyData(CurrentTrolleyData);
        }

        public void WritePauseRegions()
        {
            WriteTrolleyCsv();
            if (_rawData.HasImuData)
                WriteIMUData();
        }

        private void WriteIMUData()
        {
            // IMU pause points are paired with regions by position, so the i-th region updates the
            // i-th IMU pause; unchanged regions are skipped, and the count check fires only for a
            // changed region past the IMU list.
            var pauseRegions = _rawData.IMUData.MLine.Points.Where(p => p.Type == MeasurementPointType.Pause).ToArray();
            for (var i = 0; i < PauseRegions.Count; i++)
            {
                var measurementPauseViewModel = PauseRegions[i];
                if (!measurementPauseViewModel.OffsetChanged) continue;
                if (i >= pauseRegions.Length)
                    throw new InvalidDataException("Unequal number of pause regions in trolley and IMU data");

                var pauseRegion = pauseRegions[i];
                _rawData.IMUData.UpdateMeasurementPauseOffset(pauseRegion, measurementPauseViewModel.Offset);
            }

            // The metadata is always rewritten, even when no offset changed.
            _rawData.IMUData.WriteMetaData(
                System.IO.Path.Combine(GedoScan2Project.Current.ScanDataDirectory, _rawData.IMUMetaDataFilename));
        }

        private void WriteTrolleyCsv()
        {
            // Passing false keeps every odometer as stored and only replaces the offset on matched
            // pause end triggers.
            var newTrolleyData = new TrolleyData(EnumerateNewTrolleyItems(false));

            newTrolleyData.Save(_rawData.TrolleyCsvFilenames.Single());
        }

        private IEnumerable<ITrolleyItem> EnumerateNewTrolleyItems(bool modifyOdometer)
        {
            // Shift built up by earlier pauses, measured against the original odometers; it starts
            // at zero and is added to every later item.
            var deltaOdometer = 0.0;
            TrolleyEvacPauseStartTrigger pauseStart = null;

            var oldTrolleyData = _rawData.TrolleyData.Values.First();

            foreach (var trolleyItem in oldTrolleyData.Items)
            {
                if (trolleyItem.Type == TrolleyDataItemType.TrolleyEvacPauseStartTrigger)
                {
                    pauseStart = GetNewTrolleyItem(deltaOdometer, trolleyItem) as TrolleyEvacPauseStartTrigger;
                    yield return pauseStart;
                }
                else if (trolleyItem is TrolleyEvacPauseEndTrigger end && pauseStart != null && TryGetEvacRegion(end, out var region))
                {
                    // Example: a shifted start at 100 with offset 5 gives a new end at 105; if the
                    // stored end was 103, the shift becomes 2 and later items move by 2. Because
                    // the start already carries earlier shifts, the shift stays cumulative.
                    if (modifyOdometer)
                    {
                        var newOdometer = pauseStart.Odometer + region.Offset;
                        deltaOdometer = newOdometer - end.Odometer;
                    }

                    // The end trigger always carries the region's offset; with modifyOdometer
                    // false the shift is zero and its odometer is unchanged.
                    end = new TrolleyEvacPauseEndTrigger(end.Id, end.TimeStamp, end.Odometer + deltaOdometer, region.Offset);
                    yield return end;
                    pauseStart = null;
                }
                else
                {
                    yield return GetNewTrolleyItem(deltaOdometer, trolleyItem);
                }
            }
        }

        private bool TryGetEvacRegion(TrolleyEvacPauseEndTrigger pauseEnd, out MeasurementPauseViewModel region)
        {
            // Regions are keyed by time stamp; if several share one, the first wins.
            region = PauseRegions.FirstOrDefault(p => p.TimeStamp == pauseEnd.TimeStamp);
            return region != null;
        }

        private static ITrolleyItem GetNewTrolleyItem(double odometerOffset, ITrolleyItem item)
        {
            // A zero shift returns the original instance, whatever its type.
            if (odometerOffset.Equals(0)) return item;

            switch (item)
            {
                // Scanner start and stop triggers keep their odometer even when a shift applies.
                case TrolleyScannerStartTrigger scannerStart:
                    return scannerStart;
                case TrolleyScannerStopTrigger scannerStop:
                    return scannerStop;
                case TrolleyChainagePointNumber chainagePointNumber:
                    return new TrolleyChainagePointNumber(chainagePointNumber.PointNumber,
                        chainagePointNumber.TimeStamp, chainagePointNumber.Odometer + odometerOffset,
                        chainagePointNumber.ChainageDirection);
                case TrolleyChainageValue chainageValue:
                    return new TrolleyChainageValue(chainageValue.Chainage, chainageValue.TimeStamp,
                        chainageValue.Odometer + odometerOffset, chainageValue.ChainageDirection);
                case TrolleyEvacPauseStartTrigger pauseStart:
                    return new TrolleyEvacPauseStartTrigger(pauseStart.Id, pauseStart.TimeStamp,
                        pauseStart.Odometer + odometerOffset);
                case TrolleyMeasurement measurement:
                    return new TrolleyMeasurement(measurement.TimeStamp, measurement.Odometer + odometerOffset,
                        measurement.InclinationCw, measurement.Gauge);
                case TrolleyRegionOfInterestBeginTrigger roiBegin:
                    return new TrolleyRegionOfInterestBeginTrigger(roiBegin.TimeStamp,
                        roiBegin.Odometer + odometerOffset, roiBegin.AngleMin, roiBegin.AngleMax);
                case TrolleyRegionOfInterestEndTrigger roiEnd:
                    return new TrolleyRegionOfInterestEndTrigger(roiEnd.TimeStamp, roiEnd.Odometer + odometerOffset);
                case TrolleySynchronizationPoint syncPoint:
                    return new TrolleySynchronizationPoint(syncPoint.PointNumber, syncPoint.TimeStamp,
                        syncPoint.Odometer + odometerOffset);
                // Any other type, including a pause end that fell through to the generic branch,
                // throws once the shift is nonzero.
                default:
                    throw new InvalidCastException("Unknown TrolleyItem type");
            }
        }

        private void FindPauseRegionsInTrolleyData(TrolleyData data)
        {
            PauseRegions.Clear();
            // Each pause end trigger becomes one region in file order, which is the order the IMU
            // pairing relies on.
            var pauseEnds = data.Items.OfType<TrolleyEvacPauseEndTrigger>().ToArray();
            var pauseCount = pauseEnds.Length;
            for (var i = 0; i < pauseCount; i++)
            {
                var pauseEnd = pauseEnds[i];
                var pauseStartTime = pauseEnds[i].TimeStamp;
                var pauseRegion = new MeasurementPauseViewModel(pauseEnd.Odometer, pauseEnd.Offset, pauseStartTime);
                // Subscribing here ties every offset edit to a full rebuild of the trolley data.
                pauseRegion.PropertyChanged += PauseRegionChanged;

                PauseRegions.Add(pauseRegion);
            }
        }

        private void PauseRegionChanged(object sender, PropertyChangedEventArgs e)
        {
            // The rebuild always starts from the imported items, so the result reflects all
            // current offsets at once, not just the edited one.
            CurrentTrolleyData = new TrolleyData(EnumerateNewTrolleyItems(true));
            TrolleyDataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
