/*
 * Creates the settings view model for a synchronization mode from trolley data. The second
 * overload takes the trolley data out of preprocessed data and delegates to the first.
 */
using System;
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Absolute;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.DesignData;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Local;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization
{
    public static class SynchronizationSettingsFactory
    {
        public static ISynchronizationSettings Create(SynchronizationMode mode,
            Brimeto.Rw.IO.Trolley.TrolleyData trolleyData,
            Window owner)
        {
            // Only the design-data settings receive the owner window; the local and absolute
            // settings are built from the trolley data alone. An unknown mode throws
            // ArgumentOutOfRangeException.
            switch (mode)
            {
                case SynchronizationMode.Local:
                    return new LocalSyncSettingsViewModel(trolleyData);

                case SynchronizationMode.DesignData:
                    return new DesignDataSyncSettingsViewModel(trolleyData, owner);

                case SynchronizationMode.Absolute:
                    return new AbsoluteSyncSettingsViewModel(trolleyData);

                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        public static ISynchronizationSettings Create(SynchronizationMode mode,
            PreprocessedData data,
            Window owner)
        {
            ArgumentNullException.ThrowIfNull(data);

            // Only the first trolley data the collection enumerates is used; an empty collection
            // makes First throw InvalidOperationException.
            return Create(mode, data.TrolleyData.Values.First(), owner);
        }

    }
}
