/*
 * Checks the track imports from a track data file, a generic CSV and design data. Each builds
 * BSplineTrack objects the way the import code does, then sends them through SaveAndReload, so
 * every assertion applies to a track read back from the .track stream. Internal and private parts
 * of the importers (the CSV dialog's view model, the command's LoadDesignTrack, the design
 * dialog's file fields) are reached through reflection. The WPF settings are loaded through
 * TestSettings and set where a result depends on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Windows.ImportDesignData;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.FormatDescriptions;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// Track imports as the commands run them once their file and dialog choices are made: the
/// tracks are built and stored as project .track files, which the track nodes read back.
/// </summary>
public class TrackImportTests
{
    /// <summary>
    /// Writes the track to a new temporary .track file and reads it back. The write stream is
    /// closed by its using block before the file is opened for reading.
    /// </summary>
    private static BSplineTrack SaveAndReload(BSplineTrack track)
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("tracks").FullName, "t.track");
        using (var fs = new FileStream(file, FileMode.Create))
        {
            BSplineTrack.ToStream(track, fs);
        }

        using var read = File.OpenRead(file);
        return BSplineTrack.FromStream(read);
    }

    [Fact]
    public void GedoTrackDataFileBecomesAProjectTrack()
    {
        var gtd = Path.Combine(Directory.CreateTempSubdirectory("gtd").FullName, "line.gtd");
        var data = new RecTrackData(1.435, 1.5, "line");
        for (var i = 0; i <= 20; i++)
        {
            // There are 21 rows 5 m apart: easting 1000 to 1100 on the line northing 2000, and
            // chainage 100 to 200. That gives a 100 m track whose middle, 50 m from its start,
            // lies at easting 1050.
            data.Add(new RecTrackDataRow((i + 1).ToString(), "", 1000 + i * 5.0, 2000, 300, 1.435, 0, 100 + i * 5.0, Side.Left, Side.Left));
        }
        data.Save(gtd);

        var track = SaveAndReload(RecTrackData.Load(gtd).CreateTrack());

        Assert.Equal(100, track.LocalEndStation - track.LocalBeginStation, 1);
        var middle = track.EvaluateAtLocalStation(track.LocalBeginStation + 50).TrackCenter;
        Assert.Equal(1050, middle.X, 2);
        Assert.Equal(2000, middle.Y, 2);
        // The reference gauge must survive the file save, the load and the .track round trip.
        Assert.Equal(1.435, track.ReferenceGauge, 6);
    }

    [Fact]
    public void GenericCsvWithARightAngleTurnGivesTwoTracks()
    {
        TestSettings.Load();
        // The format description below also carries gauge 1.435 and cant base 1.5, but the shared
        // settings are set too, because other tests may change them.
        WpfCoreSettings.Default.ReferenceGauge = 1.435;
        WpfCoreSettings.Default.CantBase = 1.5;
        var csv = Path.Combine(Directory.CreateTempSubdirectory("csv").FullName, "survey.csv");
        var lines = new List<string>();
        for (var i = 0; i <= 20; i++)
        {
            // The survey runs east along y = 0 from (0, 0) to (100, 0), then turns 90° and runs
            // north to (100, 100), 5 m per point. The corner point is not repeated.
            lines.Add($"{i * 5}.0;0.0;10.0");
        }
        for (var i = 1; i <= 20; i++)
        {
            lines.Add($"100.0;{i * 5}.0;10.0");
        }
        File.WriteAllLines(csv, lines);

        // The dialog's view model is internal to its library; it is driven as the dialog drives
        // it: the file is set on load, then a format description is picked.
        var viewModelType = typeof(ImportCsvTrackFormat).Assembly
            .GetType("Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.ImportGenericCsvViewModel")!;
        // The view model is built with its parameterless constructor, as the dialog does, and is
        // then given the file and the column mapping.
        var viewModel = Activator.CreateInstance(viewModelType)!;
        viewModelType.GetProperty("FileName")!.SetValue(viewModel, csv);
        var format = new ImportCsvTrackFormat(1, ColumnSeparator.Semicolon, DistanceUnitSystem.Metric, 1.435, 1.5,
        [
            new ImportCsvTrackColumnDescription(0, ImportColumnUsage.CenterLineEasting, Unit.Meter),
            new ImportCsvTrackColumnDescription(1, ImportColumnUsage.CenterLineNorthing, Unit.Meter),
            new ImportCsvTrackColumnDescription(2, ImportColumnUsage.CenterLineElevation, Unit.Meter),
        ]);
        viewModelType.GetProperty("FormatDescription")!.SetValue(viewModel, format);

        // GenerateTracks is called with 3.0 and splits the survey at the right-angle turn. The
        // first track ends on y = 0 and the second at (100, 100).
        var generated = (IEnumerable<BSplineTrack>)viewModelType.GetMethod("GenerateTracks")!.Invoke(viewModel, [3.0])!;
        var tracks = generated.Select(SaveAndReload).ToArray();

        Assert.Equal(2, tracks.Length);
        var firstEnd = tracks[0].EvaluateAtLocalStation(tracks[0].LocalEndStation).TrackCenter;
        var secondEnd = tracks[1].EvaluateAtLocalStation(tracks[1].LocalEndStation).TrackCenter;
        Assert.Equal(0, firstEnd.Y, 2);
        Assert.Equal(100, secondEnd.X, 2);
        Assert.Equal(100, secondEnd.Y, 2);
    }

    /// <summary>
    /// Design data: the dialog's view model, with the stored Core.ini defaults (Db2020, sectional
    /// curves) for a straight and other choices for a right-hand arc of radius 200, goes through
    /// the command's LoadDesignTrack. The file paths are put where the dialog's pickers put them
    /// (its property setters run the validator, whose texts come from the WPF localizer).
    /// </summary>
    [Fact]
    public void DesignDataSetsImportSaveAndReopen()
    {
        TestSettings.Load();
        // LoadDesignTrack is private and static, so it is looked up by name and invoked with the
        // view model, a progress reporter and a cancellation token.
        var load = typeof(Commands.Tracks.ExportTrackCommand).Assembly
            .GetType("Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImportTrackFromDesignDataCommand")!
            .GetMethod("LoadDesignTrack", BindingFlags.NonPublic | BindingFlags.Static)!;

        // Writes the horizontal, vertical and cant files for one 100 m element and sets the
        // private path fields directly, which bypasses the setters and their localized validator.
        // The element code and the cant are the only inputs that change between calls.
        BSplineTrack Import(string element, double cant)
        {
            var dir = Directory.CreateTempSubdirectory("design").FullName;
            var vm = new ImportDesignDataViewModel();
            foreach (var (field, ext, lines) in new[]
                     {
                         ("_horizontalAlignmentFile", "tdt", new[] { "0 0 0 0 0 0 0 0", $"0 1000 2000 100 {element} 100 200 200" }),
                         ("_verticalAlignmentFile", "hdt", ["1", "0 100 0", "100 101 0"]),
                         ("_cantFile", "udt", [$"0 -0.75 0 0.75 {cant} 0", $"100 -0.75 0 0.75 {cant} 0"]),
                     })
            {
                File.WriteAllLines(Path.Combine(dir, "axis." + ext), lines);
                typeof(ImportDesignDataViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!
                    .SetValue(vm, Path.Combine(dir, "axis." + ext));
            }

            // The track type taken from the current settings must be one the dialog offers.
            Assert.Contains(vm.TrackType, vm.TrackTypes);
            return SaveAndReload((BSplineTrack)load.Invoke(null, [vm, new Progress<int>(), CancellationToken.None])!);
        }

        var straight = Import("0", 0);
        // The straight was imported with the stored defaults. These two settings change only the
        // second import, the arc.
        WpfCoreSettings.Default.TrackType = DesignTrackType.Dim360;
        WpfCoreSettings.Default.VerticalCurveType = VerticalCurveType.Continuous;
        var arc = Import("1", 0.1);

        Assert.Equal(100, straight.LocalEndStation - straight.LocalBeginStation, 2);
        var end = straight.EvaluateAtLocalStation(straight.LocalEndStation).TrackCenter;
        // The straight runs east 100 m from (1000, 2000), so it ends at (1100, 2000).
        Assert.Equal((1100, 2000), (Math.Round(end.X, 2), Math.Round(end.Y, 2)));
        Assert.Equal("StepFunctionStayAtValue", straight.LocalTrack.ReferenceRailInterpolationMode.ToString());
        end = arc.EvaluateAtLocalStation(arc.LocalEndStation).TrackCenter;
        // A 100 m arc of radius 200 turns through 100 / 200 = 0.5 rad. Turning right from an
        // eastward heading gives x = 1000 + 200·sin 0.5 ≈ 1095.89 and y = 2000 - 200·(1 - cos 0.5)
        // ≈ 1975.52.
        Assert.Equal((Math.Round(1000 + 200 * Math.Sin(0.5), 2), Math.Round(2000 - 200 * (1 - Math.Cos(0.5)), 2)), (Math.Round(end.X, 2), Math.Round(end.Y, 2)));
    }
}
