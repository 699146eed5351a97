using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Synchronization.Local;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Synchronization;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// Synchronization settings of a small synthetic trolley recording (50 m of odometer,
/// two sync points).
/// </summary>
public class SynchronizationSettingsTests
{
    static SynchronizationSettingsTests()
    {
        TestSettings.Load();
    }

    private static TrolleyData Recording()
    {
        var items = new List<ITrolleyItem> { new TrolleySynchronizationPoint("s1", 1000, 10.0) };
        for (var i = 0; i <= 50; i++)
        {
            items.Add(new TrolleyMeasurement(2000 + i * 1000L, i, 0.001, 1.435));
        }
        items.Add(new TrolleySynchronizationPoint("s2", 60000, 40.0));
        return new TrolleyData(items, isSynchronized: true);
    }

    [Fact]
    public void LocalSynchronizationBuildsTheOdometerTrackTiedToTheFirstItem()
    {
        var settings = new LocalSyncSettingsViewModel(Recording()) { ReferenceGauge = 1.435, CantBase = 1.5 };

        var track = settings.TryCreateTrackWithSyncPoints();

        Assert.NotNull(track);
        Assert.True(track.IsValid);
        Assert.Equal("local", Assert.Single(track.SynchronizationPoints).Identifier);
        Assert.Equal(50.0, track.Track.LocalEndStation - track.Track.LocalBeginStation, 1);
    }

    [Fact]
    public void LocalSynchronizationRefusesAGaugeNotBelowTheBaseCant()
    {
        var settings = new LocalSyncSettingsViewModel(Recording()) { CantBase = 1.5, ReferenceGauge = 1.6 };

        Assert.True(settings.HasErrors);
        Assert.Null(settings.TryCreateTrackWithSyncPoints());
    }

    [Fact]
    public void TheDialogsModesAreTheModesOfTheirSettings()
    {
        // the synchronization dialogs offer FromScannerMovement, MTP and BTO; the settings factory
        // (its Window parameter and the absolute and design-data settings need WPF) switches on
        // Local, Absolute and DesignData, the modes the settings report
        Assert.Equal(SynchronizationMode.FromScannerMovement, new LocalSyncSettingsViewModel(Recording()).Mode);
        Assert.Equal((SynchronizationMode.Absolute, SynchronizationMode.DesignData), (SynchronizationMode.MTP, SynchronizationMode.BTO));
        Assert.Equal(new[] { "Local", "AbsoluteMeasurement", "DesignData" },
            new[] { SynchronizationMode.FromScannerMovement, SynchronizationMode.MTP, SynchronizationMode.BTO }.Select(m => m.ToString()));
        // "store into new measurement" of the sync-exists dialog takes the preprocessing command's copy path
        Assert.Equal(SyncExistsDialogResult.NewMeasurement, SyncExistsDialogResult.StoreIntoNewMeasurement);
    }

    /// <summary>The modes a dialog offers (GetAllowedModes, run by its constructors), then the one it selects.</summary>
    private static SynchronizationMode[] DialogModes(TrolleyData data, bool perpendicularScan)
    {
        var args = new object?[] { data.ScanningMode, perpendicularScan, null };
        var allowed = (SynchronizationMode[])typeof(SynchronizationSettingsViewModel)
            .GetMethod("GetAllowedModes", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args)!;
        return allowed.Append((SynchronizationMode)args[2]!).ToArray();
    }

    [Fact]
    public void ARecordedMeasurementOpensTheDialogsWithModesTheSettingsFactoryBuilds()
    {
        // a trolley file with sync points as the writer writes it and the raw data import reads it
        var file = Path.GetTempFileName();
        Recording().Save(file);
        var recorded = new TrolleyData(file, strictMode: true);
        File.Delete(file);

        Assert.Equal(new[] { SynchronizationMode.Local, SynchronizationMode.Absolute, SynchronizationMode.DesignData, SynchronizationMode.Absolute },
            DialogModes(recorded, true));
        // the calibration import and the IMU preprocessing take a measurement with sync points
        Assert.Equal((ScanningMode.Track, ScanningMode.Sr2), (recorded.ScanningMode, recorded.ScanningMode));
        Assert.Equal("Absolute", recorded.ScanningMode.ToString());

        // no sync points: local only, and only for a perpendicular scan; chainage values only: design data
        var local = new TrolleyData(Recording().Items.OfType<TrolleyMeasurement>());
        Assert.Equal(new[] { SynchronizationMode.Local, SynchronizationMode.Local }, DialogModes(local, true));
        Assert.IsType<System.InvalidOperationException>(Assert.Throws<TargetInvocationException>(() => DialogModes(local, false)).InnerException);
        var chainage = new TrolleyData(new ITrolleyItem[] { new TrolleyChainageValue(100.0, 1000, 0.0, Brimeto.Rw.Core.Direction.Ahead), new TrolleyMeasurement(2000, 1.0, 0.001, 1.435) });
        Assert.Equal(new[] { SynchronizationMode.DesignData, SynchronizationMode.DesignData }, DialogModes(chainage, false));
        Assert.Equal(new[] { "Absolute", "RelativeWithPointNumbersOnly", "RelativeWithChainageValuesOnly", "RelativeMixed", "Local" },
            System.Enum.GetValues<ScanningMode>().Distinct().Select(m => m.ToString()));
    }
}
