/*
 * Runs the track writers of ExportTrackCommand on a small straight synthetic track and checks
 * single rows of their output. The command's private static writers are called through reflection
 * by RunWriter, which first pins the shared export settings. The writer classes are built directly
 * with the coordinate choices a dialog would pass. Each test writes to its own temporary folder
 * and reads the file back as text or through RecTrackData.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks;
using Brimeto.Rw.IO.CsvFiles.Track;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.IO.Track;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Tests;

/// <summary>
/// Track exports of ExportTrackCommand, one per ExportTrackFormat, after the save dialog has given
/// a file: the command's own writer methods where they take no dialog, else the writer class the
/// command hands the dialog's choices to. Not run here, as they need the WPF runtime: Dxf (layer
/// names come from the WPF localizer) and D1D2 (its outcome is a message box). GedoTrackBinary is
/// the .track stream of the track imports.
/// </summary>
public class TrackExportTests
{
    /// <summary>
    /// Large formats distances and positions, and Small formats small values such as gauge and
    /// cant, which come out in mm ("1435", "3.0", "Cant[mm]").
    /// </summary>
    private static readonly DistanceUnitSystem Metric = DistanceUnitSystem.Metric;
    private static readonly UnitDisplayStyle Large = UnitsManager.GetAsciiExportStyle(Metric, UnitType.Distance);
    private static readonly UnitDisplayStyle Small = UnitsManager.GetAsciiExportStyle(Metric, UnitType.DeltaX);

    static TrackExportTests()
    {
        TestSettings.Load();
    }

    /// <summary>A straight 10 m track heading east, inclined 0.002 (3 mm of cant on the 1.5 m base).</summary>
    private static BSplineTrack Track(double y = 0, int length = 10)
    {
        // Builds one row per metre: easting 1000 + i, chainage i, and a fixed elevation of 300.
        // Length 10 gives 11 rows from 0 m to 10 m, and the given y shifts the whole line north.
        var data = new RecTrackData(1.435, 1.5, "line");
        for (var i = 0; i <= length; i++)
        {
            data.Add(new RecTrackDataRow((i + 1).ToString(), "", 1000 + i, 2000 + y, 300, 1.435, 0.002, i, Side.Left, Side.Left));
        }

        return data.CreateTrack(1);
    }

    /// <summary>
    /// Every call makes a new temporary folder, so no test sees another test's file. The folders
    /// are not removed.
    /// </summary>
    private static string File(string name) => Path.Combine(Directory.CreateTempSubdirectory("export").FullName, name);

    /// <summary>
    /// The writers read step size and separators from the shared AppSettings, so each run sets them
    /// again. With a step of 3 and no rounding, rows fall at stations 0, 3, 6, 9, and ";" and "."
    /// keep the expected strings the same on any system culture.
    /// </summary>
    private static void RunWriter(string name, params object[] arguments)
    {
        AppSettings.Default.ExportStepSize = 3;
        AppSettings.Default.ExportRoundToNextMultiple = false;
        AppSettings.Default.ExportCsvSeparatorsFromSystem = false;
        AppSettings.Default.ExportCsvColumnSeparator = ";";
        AppSettings.Default.ExportCsvDecimalSeparator = ".";
        typeof(ExportTrackCommand).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, arguments);
    }

    [Fact]
    public void DbFormatWritesCentreLowerRailGaugeAndCantPerStep()
    {
        var file = File("db.csv");
        RunWriter("WriteGiCTrack", Track(), file, Metric, Large, Small);

        var lines = System.IO.File.ReadAllLines(file);
        Assert.Equal(7, lines.Length);
        // The row at station 3 has easting 1003. The lower rail lies 1.5 mm below the 300 m centre
        // (half of the 3 mm cant), which gives 299.9985, with a gauge of 1435 mm and a cant of 3
        // mm.
        Assert.Equal("2;;1003.0000;2000.0000;299.9985;1435;3", lines[3]);
    }

    [Fact]
    public void GaugeCantAndTwistLeavesTheTwistEmptyWithinOneTwistBaseOfTheEnd()
    {
        // Twist needs a point one twist base (3 m) further on. Station 6 has it at 9 ≤ 10 and gets
        // a twist of 0; station 9 would need 12, past the end at 10, so both twist columns stay
        // empty.
        AppSettings.Default.TwistBase = 3;
        var file = File("gct.csv");
        RunWriter("WriteGaugeCantTwist", Track(), "line", file, Metric, Large);

        var lines = System.IO.File.ReadAllLines(file);
        Assert.Equal("line;2;6.0000;0;6.0000;6.0000;1.4350;0.0030;0.0000;0.0000;", lines[4]);
        Assert.Equal("line;3;9.0000;0;9.0000;9.0000;1.4350;0.0030;;;", lines[5]);
    }

    [Fact]
    public void GedoTrackDataFileSamplesEveryStepAndEndsOnTheEndStation()
    {
        var file = File("t.gtd");
        // The end station 10 is not a multiple of the step 3, so a fifth row is added for it after
        // 0, 3, 6 and 9.
        RunWriter("WriteGedoTrackData", Track(), "line", null, file);

        var rows = RecTrackData.Load(file).Data;
        Assert.Equal(["1", "2", "3", "4", "5"], rows.Select(r => r.PointNumber));
        Assert.Equal(9, rows[3].Chainage, 3);
        Assert.Equal(10, rows[4].Chainage, 6);
        Assert.Equal(1010, rows[4].TrackCenterEasting, 6);
    }

    [Fact]
    public void GedoTrackDataFileWritesTheEndStationOnceWhenAStepEndsOnIt()
    {
        var file = File("t9.gtd");
        // The 9 m track ends on a step, so station 9 is written once and there are only four rows.
        RunWriter("WriteGedoTrackData", Track(length: 9), "line", null, file);

        var rows = RecTrackData.Load(file).Data;
        Assert.Equal(["1", "2", "3", "4"], rows.Select(r => r.PointNumber));
        Assert.Equal(9, rows[3].Chainage, 6);
    }

    /// <summary>AlmostCompleteTrack: the options dialog's rail choices feed TrackWriter.</summary>
    [Fact]
    public void CoordinateExportWritesBothRailsAndTheCentre()
    {
        var file = File("c.csv");
        var provider = new TrackCoordinateProvider(ti => ti.LeftRailAtInnerEdge, ti => ti.TrackCenter, ti => ti.RightRailAtInnerEdge);
        // AutoFlush is turned off and Flush is called before the using block disposes the writer,
        // so the file is complete before it is read.
        using (var writer = new TrackWriter(provider, file, Metric, Large, Small, ";", NumberFormatInfo.InvariantInfo,
                   WpfCoreSettings.Default.GlobalStationFormat))
        {
            writer.AutoFlush = false;
            writer.WriteTrack(Track(), 3, false);
            writer.Flush();
        }

        var row = System.IO.File.ReadAllLines(file)[3].Split(';');
        // The track heads east, so the left rail lies north of the centre: 2000 + 1.435 / 2 =
        // 2000.7175. The right rail lies south at 1999.2825, and all three share the easting 1003.
        Assert.Equal(["1003.0000", "2000.7175", "1003.0000", "2000.0000", "1003.0000", "1999.2825"],
            new[] { row[2], row[3], row[5], row[6], row[8], row[9] });
    }

    /// <summary>TrackDistance: the track node dropped as parameter is compared with this one.</summary>
    [Fact]
    public void TrackDistanceReportsTheOffsetOfTheComparedTrack()
    {
        var file = File("d.csv");
        var reference = Track();
        // The compared track is the same line moved 0.5 m north.
        var compared = Track(0.5);
        using (var writer = new TrackDistanceWriter("a", reference.TrackSource.ToString(), "b", compared.TrackSource.ToString(),
                   "project", file, Large, Small, ';', NumberFormatInfo.InvariantInfo, WpfCoreSettings.Default.GlobalStationFormat))
        {
            writer.InitializeWriter(ti => ti.LeftRailAtInnerEdge, ti => ti.TrackCenter, ti => ti.RightRailAtInnerEdge);
            writer.AutoFlush = false;
            writer.WriteTrack(reference, compared, 3);
            writer.Flush();
        }

        var text = System.IO.File.ReadAllText(file);
        // The centres are 500 mm apart. The nearest rails are the reference left rail at 2000.7175
        // and the compared right rail at 2000.5 - 0.7175 = 1999.7825, which gives 1435 - 500 = 935
        // mm.
        Assert.Contains("Min. Axis-To-Axis Lateral:\t500.0 mm", text);
        Assert.Contains("Min. Rail-To-Rail Lateral:\t935.0 mm", text);
    }

    /// <summary>UserDefined: the columns of the template picked in the dialog, after the comment lines.</summary>
    [Fact]
    public void UserTemplateWritesItsColumnsAfterTheComments()
    {
        var file = File("u.csv");
        var provider = new TrackCoordinateProvider(ti => ti.LeftRailAtInnerEdge, ti => ti.TrackCenter, ti => ti.RightRailAtInnerEdge);
        IGenericCsvColumn[] columns =
        [
            new GenericCsvExportColumn("E", ExportHeaderType.CenterEasting, Large),
            new GenericCsvExportColumn("Cant", ExportHeaderType.SignedCant, Small),
        ];
        // The "line" entry becomes a "#line" comment line, and the true argument appears to add
        // the "#"-prefixed header with units.
        using (var writer = new UserDefinedTrackWriter(provider, file, ";", NumberFormatInfo.InvariantInfo, true, columns, ["line"]))
        {
            writer.AutoFlush = false;
            writer.WriteTrack(Track(), 3, false);
            writer.Flush();
        }

        var lines = System.IO.File.ReadAllLines(file);
        // The first data row is station 0 (easting 1000) and the last is the end station 10
        // (easting 1010); the cant is 3.0 mm throughout.
        Assert.Equal(["#line", "#E[m];Cant[mm]", "1000.0000;3.0"], lines.Take(3));
        Assert.Equal("1010.0000;3.0", lines[^1]);
    }
}
