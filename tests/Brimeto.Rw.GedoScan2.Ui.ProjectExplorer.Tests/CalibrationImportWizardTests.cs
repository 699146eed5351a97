/*
 * Drives the calibration import wizard's per-measurement rows and its copy task against scan
 * folders written to a temporary directory. Each measurement row watches a track collection that
 * is shared with the test, so adding tracks later changes the short tracks the row offers, the
 * track it has assigned and its errors. The copy test builds the same lists the dialog passes to
 * the command. It runs the nested copy task through reflection and then reads back every file the
 * task wrote.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.IO.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.IO.IniFiles.Scanners;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using Brimeto.Sde;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// The calibration import wizard (ImportCalibrationCommand): measurements checked on the first
/// tab, a track assigned to each on the second, reference points on the third, then the copy task
/// the command runs. The tab view models that need the WPF runtime (collection views) are left
/// out; their per-measurement rows and the command's copy task are driven as the wizard drives them.
/// </summary>
public class CalibrationImportWizardTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temporary tree.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("calibimport").FullName;

    /// <summary>
    /// Runs once before the first instance is created, so settings and SdeContext are in place
    /// before any test touches project or measurement types.
    /// </summary>
    static CalibrationImportWizardTests()
    {
        TestSettings.Load();
        SdeContext.Initialize(NullLoggerFactory.Instance);
    }

    /// <summary>
    /// Deletes the scans and the project folder recursively, so the project must already be closed
    /// by the time this runs.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>A recorded run of the scan folder: trolley file with sync points P1..P3 and one raw scan.</summary>
    private RawDataImportEntryViewModel Measurement(string name)
    {
        var dir = Directory.CreateDirectory(Path.Combine(_dir, "scans", name)).FullName;
        var trolleyFile = Path.Combine(dir, name + "Trolley.csv");
        // The file contents carry the measurement name, so the copy test can prove that each file
        // reached its own measurement's folder.
        File.WriteAllText(trolleyFile, "trolley " + name);
        var scanFile = Path.Combine(dir, name + "-001.scan");
        File.WriteAllText(scanFile, "scan " + name);
        // The sync point names P1, P2 and P3 are what a track's point numbers must match for it to
        // cover this measurement.
        var trolley = new TrolleyData(new List<ITrolleyItem>
        {
            new TrolleySynchronizationPoint("P1", 1000, 0.0),
            new TrolleySynchronizationPoint("P2", 2000, 5.0),
            new TrolleySynchronizationPoint("P3", 3000, 10.0),
        }, isSynchronized: true);
        // The geometry file name "scan.geo" and the Velnonor template are what the copy test later
        // finds in the raw folder.
        var measurement = new GedoScanMeasurement(dir, name, "scan.geo", trolleyFile, ScanGeometry.FromTemplate(ScannerType.Velnonor), trolley);
        var row = new RawDataImportEntryViewModel(measurement, null, null, ImuContentStatus.NotRequired);
        row.RawScans.Add(RawScan.FromSingleFile(scanFile));
        return row;
    }

    private static CalibrationGtdTrackViewModel Track(double length, params string[] pointNumbers)
    {
        var data = new RecTrackData(1.435, 1.5, "T" + length);
        for (var i = 0; i < pointNumbers.Length; i++)
        {
            // Points are spread evenly along x from 0 to the given length; for example, Track(10,
            // "P1", "P2", "P3") puts them at x = 0, 5 and 10.
            var x = length * i / (pointNumbers.Length - 1);
            data.Add(new RecTrackDataRow(pointNumbers[i], "", x, 0, 0, 1.435, 0, x, Side.Left, Side.Left));
        }
        return new CalibrationGtdTrackViewModel($"T{length}.gtd", data);
    }

    [Fact]
    public void MeasurementsAreOfferedShortTracksAndTakeOneThatHoldsAllTheirSyncPoints()
    {
        var tracks = new ObservableCollection<CalibrationTrackViewModel>();
        var row = new ImportCalibrationMeasurementViewModel(Measurement("m1"), tracks);
        // With no tracks loaded, no track can be assigned, so the row starts with errors.
        Assert.True(row.HasErrors);

        tracks.Add(Track(16, "P1", "P2", "P3"));
        tracks.Add(Track(10, "P1", "P2"));
        // Only the 10 m P1/P2 track is offered, which the match count of 2 below confirms; the 16
        // m track is left out even though it holds all three points.
        Assert.Single(row.ShortTracks);
        // A single short track that lacks P3 is not assigned automatically.
        Assert.Null(row.AssignedTrack);

        row.AssignedTrack = row.ShortTracks[0];
        Assert.Equal(2, row.MatchingSyncPointCount);
        // Two of the three sync points still leave the row in error.
        Assert.True(row.HasErrors);

        var covering = Track(10, "P1", "P2", "P3");
        tracks.Add(covering);
        row.AssignedTrack = covering;
        Assert.Equal(3, row.MatchingSyncPointCount);
        Assert.False(row.HasErrors);
    }

    [Fact]
    public void CopyTaskWritesEachMeasurementWithItsTrackAndTheReferencePoints()
    {
        var project = GedoScan2Project.CreateNew(Path.Combine(_dir, "project.gs2"));
        try
        {
            // tab 2: one covering track is loaded and assigned to both measurements by itself
            var tracks = new ObservableCollection<CalibrationTrackViewModel>();
            // The rows are created before the track is added; they react when the shared
            // collection changes.
            var rows = new[] { Measurement("m1"), Measurement("m2") }
                .Select(m => new ImportCalibrationMeasurementViewModel(m, tracks)).ToArray();
            tracks.Add(Track(10, "P1", "P2", "P3"));
            // No row has errors, which shows that adding the one covering track assigned it to
            // both rows.
            Assert.All(rows, r => Assert.False(r.HasErrors));

            // what CalibrationImportDialog hands the command
            var measurements = rows.Select(r => r.RawData).ToList();
            // GetFinalData gets the row's trolley sync items, so the final track takes the
            // trolley's spelling of each point name.
            var finalTracks = rows.Select(r => r.AssignedTrack.GetFinalData(r.TrolleyData.SynchronizationItems)).ToList();
            var refPoints = new List<ReferencePoint>
            {
                new("S1", new Point3D(2, 1, 1)), new("S2", new Point3D(4, -1, 1)), new("S3", new Point3D(6, 1, 2)),
            };

            // The task type is a non-public nested class, so it is reached by name; if the name
            // changes, this lookup returns null and the test fails here.
            var taskType = typeof(ImportCalibrationCommand).GetNestedType("CopyCalibrationDataTask", BindingFlags.NonPublic)!;
            // The first argument, "calib", becomes the name of the subfolder under the project's
            // calibration directory.
            var task = (IProgressTask)Activator.CreateInstance(taskType, "calib", measurements, finalTracks, refPoints)!;
            task.Run(new Progress<ProgressInfo>(), CancellationToken.None);
            // WriteSmallFiles is called after Run; the checks below cover the output of both steps
            // together.
            taskType.GetMethod("WriteSmallFiles")!.Invoke(task, null);

            // The task is given no project, yet its output is checked under the
            // CalibrationDirectory of the project created above.
            var calibDir = Path.Combine(project.CalibrationDirectory, "calib");
            foreach (var name in new[] { "m1", "m2" })
            {
                // Each measurement is copied to calib/raw/<name>, keeping the original names of
                // its trolley and scan files.
                var raw = Path.Combine(calibDir, "raw", name);
                Assert.Equal("trolley " + name, File.ReadAllText(Path.Combine(raw, name + "Trolley.csv")));
                Assert.Equal("scan " + name, File.ReadAllText(Path.Combine(raw, name + "-001.scan")));
                Assert.Equal(ScannerType.Velnonor, ScanGeometryReader.Read(Path.Combine(raw, "scan.geo")).ScannerType);
                // The track is saved as track.gtd, with every sync point of the measurement in
                // order.
                Assert.Equal(new[] { "P1", "P2", "P3" }, RecTrackData.Load(Path.Combine(raw, "track.gtd")).Data.Select(d => d.PointNumber));
            }
            // The reference points go to refpoints.csv in the root of the calibration folder, not
            // into each measurement's folder.
            using var reader = new ReferencePointsReader(Path.Combine(calibDir, "refpoints.csv"));
            Assert.Equal(new[] { "S1", "S2", "S3" }, reader.ReadCsvItems().Select(p => p.Id));
        }
        finally
        {
            // Closing in finally releases the project even when an assertion fails, before Dispose
            // deletes the folder.
            project.Close();
        }
    }
}
