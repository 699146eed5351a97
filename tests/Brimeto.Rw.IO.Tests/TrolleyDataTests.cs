/*
 * Covers trolley logs held in TrolleyData: saving and strictly re-reading a file, column and
 * timestamp checks, and UTC continuation past midnight. It also covers the clean-up of duplicate
 * or unsynchronous synchronization points, reverse-drive measurements and triggers. Most tests
 * build TrolleyData from an item array; the file tests use a temp CSV that is deleted in finally.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.Exceptions;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Xunit;

namespace Brimeto.Rw.IO.Tests
{
    public class TrolleyDataTests
    {
        private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "Trolley.csv");

        /// <summary>
        /// Sample items of many kinds with rising timestamps, so a strict read accepts the saved
        /// file.
        /// </summary>
        private static ITrolleyItem[] SampleItems() => new ITrolleyItem[]
        {
            new TrolleyScannerStartTrigger(1000000),
            new TrolleyMeasurement(2000000, 0.0, 0.01, 1.435),
            new TrolleySynchronizationPoint("P1", 3000000, 1.0),
            new TrolleyChainageValue(1200.5, 4000000, 2.0, Direction.Ahead),
            new TrolleyChainagePointNumber("S2", 5000000, 3.0, Direction.Backward),
            new TrolleyMeasurement(6000000, 4.0, 0.02, 1.436),
            new TrolleyEvacPauseStartTrigger(3, 7000000, 5.0),
            new TrolleyEvacPauseEndTrigger(3, 8000000, 7.0, 2.0),
            new TrolleyRegionOfInterestBeginTrigger(9000000, 8.0, Angle.FromRad(0.5), Angle.FromRad(1.0)),
            new TrolleyRegionOfInterestEndTrigger(10000000, 8.0),
            new TrolleyScannerStopTrigger(11000000),
        };

        [Fact]
        public void SavedLogReadsBackItemByItem()
        {
            var file = TempFile();
            try
            {
                var items = SampleItems();
                new TrolleyData(items).Save(file);
                var read = new TrolleyData(file, strictMode: true);

                // Items must compare equal one by one, so every kind has to write and parse all of
                // its fields.
                Assert.Equal(items, read.Items);
                // The synchronization items are the point P1 and the two chainage items;
                // measurements and triggers are not among them.
                Assert.Equal(new[] { 3000000L, 4000000L, 5000000L }, read.SynchronizationItems.Select(s => s.TimeStamp));
                Assert.Equal(ScanningMode.Absolute, read.ScanningMode);
                // The single evac pause starts at its start trigger's 7000000, and the region of
                // interest ends at its end trigger's 10000000.
                Assert.Equal(7000000L, read.EnumerateEvacPauseIntervals().Single().Low);
                Assert.Equal(10000000L, read.RegionsOfInterest.Single().High);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RowWithFiveColumnsIsRejected()
        {
            var file = TempFile();
            try
            {
                // Five columns are one short of the measurement rows used below. The parse error
                // is wrapped, with the ArgumentException as its inner exception.
                File.WriteAllText(file, "0;;1000;0.5;0.01\n");
                var ex = Assert.Throws<InvalidDataException>(() => new TrolleyData(file));
                Assert.IsType<ArgumentException>(ex.InnerException);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void StrictModeRejectsTimestampGoingBack()
        {
            var file = TempFile();
            try
            {
                // The second timestamp is lower than the first: the default mode accepts this,
                // while strict mode throws.
                File.WriteAllText(file, "0;;2000;0.5;0.01;1.435\n0;;1000;0.6;0.01;1.435\n");
                Assert.NotNull(new TrolleyData(file));
                Assert.Throws<InvalidTrolleyTimestampException>(() => new TrolleyData(file, strictMode: true));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UtcCorrectionContinuesPastMidnight()
        {
            var file = TempFile();
            try
            {
                File.WriteAllText(file, "0;;86399000000;0.5;0.01;1.435\n0;;1000000;0.6;0.01;1.435\n");
                var data = new TrolleyData(file, utcCorrection: true);
                // The expected 86401000000 is the second stamp 1000000 plus 86400000000. The stamp
                // that fell back is shifted forward instead of staying below its predecessor.
                Assert.Equal(86401000000L, data.Items[1].TimeStamp);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DuplicateSynchronizationItemsAreFlaggedAndRemoved()
        {
            var data = new TrolleyData(new ITrolleyItem[]
            {
                new TrolleySynchronizationPoint("P1", 1000, 1.0),
                new TrolleySynchronizationPoint("P1", 2000, 5.0),
                new TrolleySynchronizationPoint("P2", 3000, 9.0),
            });
            // A P1 is flagged because the same number appears twice. Removing duplicates drops one
            // item, and then every point not in the list {P2} is dropped, leaving P2 alone.
            Assert.True(data.SynchronizationItems.First().IsDuplicate);
            Assert.Equal(1, data.RemoveDuplicateSynchronizationItems());
            Assert.Equal(1, data.RemoveUnsynchronousSynchronizationPoints(new[] { "P2" }));
            Assert.Equal("P2", ((TrolleySynchronizationPoint)data.Items.Single()).PointNumber);
        }

        [Fact]
        public void SynchronizationItemsOfABackwardRunAreNoDuplicates()
        {
            var data = new TrolleyData(new ITrolleyItem[]
            {
                new TrolleySynchronizationPoint("P3", 1000, 9.0),
                new TrolleySynchronizationPoint("P2", 2000, 5.0),
                new TrolleySynchronizationPoint("P1", 3000, 1.0),
            });
            // P3, P2 and P1 lie at falling positions with distinct numbers, so none of them is
            // flagged.
            Assert.DoesNotContain(data.SynchronizationItems, s => s.IsDuplicate);
        }

        [Fact]
        public void ReverseDriveMeasurementsAreRemoved()
        {
            var data = new TrolleyData(new ITrolleyItem[]
            {
                new TrolleyMeasurement(1000000, 0.0, 0, 1.435),
                new TrolleyMeasurement(2000000, 1.0, 0, 1.435),
                new TrolleyMeasurement(3000000, 0.5, 0, 1.435),
                new TrolleyMeasurement(4000000, 2.0, 0, 1.435),
            });
            // The distances are 0, 1, 0.5 and 2. The step back from 1 to 0.5 is a reverse drive
            // spanning stamps 2000000 to 3000000, and only the 0.5 measurement is removed, leaving
            // three.
            var reverse = data.EnumerateReverseDriveIntervals().Single();
            Assert.Equal(2000000L, reverse.Low);
            Assert.Equal(3000000L, reverse.High);
            Assert.Equal(1, data.RemoveReverseDriveMeasurements());
            Assert.Equal(3, data.Count);
        }

        [Fact]
        public void ScannerOffBetweenStopAndStart()
        {
            var data = new TrolleyData(new ITrolleyItem[]
            {
                new TrolleyScannerStartTrigger(1000),
                new TrolleyScannerStopTrigger(2000),
                new TrolleyScannerStartTrigger(3000),
                new TrolleyScannerStopTrigger(4000),
            });
            var off = data.EnumerateScannerOffIntervals().ToArray();
            // Three off intervals are expected; the middle one runs from the first stop at 2000 to
            // the second start at 3000.
            Assert.Equal(3, off.Length);
            Assert.Equal(2000L, off[1].Low);
            Assert.Equal(3000L, off[1].High);
            // The clone holds the four triggers, so RemoveTriggers must report 4.
            Assert.Equal(0, data.CloneAndFilterInclination().RemoveTriggers() - 4);
        }
    }
}
