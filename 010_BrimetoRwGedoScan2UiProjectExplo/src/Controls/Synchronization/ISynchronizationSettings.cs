/*
 * The settings of one synchronization mode, as SynchronizationSettingsFactory creates them. The
 * settings dialog rebuilds the track with sync points whenever SettingsHaveChanged is raised and
 * saves that track under TrackName when the mode has a track of its own.
 */
using System;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.IO.BinaryStreams.Scans;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization
{
    public interface ISynchronizationSettings
    {
        SynchronizationMode Mode { get; }

        string TrackName { get; }

        event EventHandler SettingsHaveChanged;

        BSplineTrackWithSyncPoints TryCreateTrackWithSyncPoints();
    }
}
