using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.GedoRecTrackData;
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
            data.Add(new RecTrackDataRow((i + 1).ToString(), "", 1000 + i * 5.0, 2000, 300, 1.435, 0, 100 + i * 5.0, Side.Left, Side.Left));
        }
        data.Save(gtd);

        var track = SaveAndReload(RecTrackData.Load(gtd).CreateTrack());

        Assert.Equal(100, track.LocalEndStation - track.LocalBeginStation, 1);
        var middle = track.EvaluateAtLocalStation(track.LocalBeginStation + 50).TrackCenter;
        Assert.Equal(1050, middle.X, 2);
        Assert.Equal(2000, middle.Y, 2);
        Assert.Equal(1.435, track.ReferenceGauge, 6);
    }

    [Fact]
    public void GenericCsvWithARightAngleTurnGivesTwoTracks()
    {
        TestSettings.Load();
        var csv = Path.Combine(Directory.CreateTempSubdirectory("csv").FullName, "survey.csv");
        var lines = new List<string>();
        for (var i = 0; i <= 20; i++)
        {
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
        var viewModel = Activator.CreateInstance(viewModelType)!;
        viewModelType.GetProperty("FileName")!.SetValue(viewModel, csv);
        var format = new ImportCsvTrackFormat(1, ColumnSeparator.Semicolon, DistanceUnitSystem.Metric, 1.435, 1.5,
        [
            new ImportCsvTrackColumnDescription(0, ImportColumnUsage.CenterLineEasting, Unit.Meter),
            new ImportCsvTrackColumnDescription(1, ImportColumnUsage.CenterLineNorthing, Unit.Meter),
            new ImportCsvTrackColumnDescription(2, ImportColumnUsage.CenterLineElevation, Unit.Meter),
        ]);
        viewModelType.GetProperty("FormatDescription")!.SetValue(viewModel, format);

        var generated = (IEnumerable<BSplineTrack>)viewModelType.GetMethod("GenerateTracks")!.Invoke(viewModel, [3.0])!;
        var tracks = generated.Select(SaveAndReload).ToArray();

        Assert.Equal(2, tracks.Length);
        var firstEnd = tracks[0].EvaluateAtLocalStation(tracks[0].LocalEndStation).TrackCenter;
        var secondEnd = tracks[1].EvaluateAtLocalStation(tracks[1].LocalEndStation).TrackCenter;
        Assert.Equal(0, firstEnd.Y, 2);
        Assert.Equal(100, secondEnd.X, 2);
        Assert.Equal(100, secondEnd.Y, 2);
    }
}
