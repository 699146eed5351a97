/*
 * Gives the local synchronization settings view sample trolley data for the designer. The sample
 * holds two synchronization points, s1 and s2, around three measurements, and is marked as already
 * synchronized.
 */
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Local
{
    internal class DesignTimeViewModel : LocalSyncSettingsViewModel
    {
        /// <summary>
        /// The synchronization points share their odometers with the first and last measurements,
        /// so the sample track spans from s1 to s2.
        /// </summary>
        private static readonly ITrolleyItem[] Items =
        {
            new TrolleySynchronizationPoint("s1", timeStamp: 12345, odometer: -4.321),
            new TrolleyMeasurement(timeStamp: 12346, odometer: -4.321, inclinationCw: 0, gauge: 1.435),
            new TrolleyMeasurement(timeStamp: 12347, odometer: 0, inclinationCw: 0, gauge: 1.435),
            new TrolleyMeasurement(timeStamp: 12348, odometer: 54.321, inclinationCw: 0, gauge: 1.435),
            new TrolleySynchronizationPoint("s2", timeStamp: 23456, odometer: 54.321),
        };

        public DesignTimeViewModel()
            : base(new TrolleyData(Items, isSynchronized: true))
        {
        }
    }
}
