/*
 * Writes every detected sleeper projection to a CSV file the user picks, one row per projection.
 * The command walks the sleeper groups in the classification tool's results and wraps each
 * projection in an ExportSleeperDetectionDataItem, which works out the row values. It passes each
 * item to ExportSleeperDetectionDataWriter, whose column table sets the header and the format of
 * each field. The number format and separator come from the application's CSV export settings.
 */
using System.Globalization;
using System.IO;
using System.Linq;

using Brimeto.Rw.eCognition.Rail;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Commands;

public sealed class ExportSleeperDetectionDataCommand : CommandBase
{
    private readonly ClassificationTool _tool;

    public ExportSleeperDetectionDataCommand(ClassificationTool tool)
    {
        _tool = tool ?? throw new ArgumentNullException(nameof(tool));

        // CanExecute reads the same HasData flag that is passed to ListenOn here, so the two must
        // stay in step.
        ListenOn<SleeperDetectionResultsViewModel, bool>(tool.SleeperDetectionResults, vm => vm.HasData);
    }

    public override bool CanExecute(object parameter) => _tool.SleeperDetectionResults.HasData;

    protected override void DoExecute(object parameter)
    {
        // A null group array counts as empty. An empty one returns before the file dialog opens,
        // so the user is never asked for a file.
        RailClassificationSleeperGroup[] groups = _tool.SleeperDetectionResults.SleeperGroups ?? [];
        if (groups.Length == 0)
        {
            return;
        }
        string filename;
        if (!ExportDialog.ExportFile("Comma Separated File|*.csv", "sleepers.csv", out filename))
        {
            return;
        }

        // These counts are only logged. For example, two groups with 3 and 4 sleepers of 2
        // projections each log 14 points from 7 sleepers across 2 tracks.
        int totalSleepers = groups.Sum(s => s.SleeperItems.Count);
        int totalPoints = groups.Sum(s => s.SleeperItems.Sum(x => x.SleeperProjections.Length));
        Logger.InfoFormat("Export {0} points from {1} sleepers across {2} track(s)", totalPoints, totalSleepers, groups.Length);

        AppSettings defaultSettings = AppSettings.Default;
        var exportSettings = defaultSettings.GetCsvExportSettings();
        // Only the first character of the configured separators string is used as the field
        // separator.
        string columnSeparators = exportSettings.columnSeparator;
        NumberFormatInfo numberFormatInfo = exportSettings.numberFormat;

        using ExportSleeperDetectionDataWriter writer = new(filename, numberFormatInfo, columnSeparators[0]);
        // The using declaration disposes the writer when the method ends. Rows come in group,
        // sleeper, projection order, so each sleeper's projections stay together.
        foreach (RailClassificationSleeperGroup group in groups)
        {
            foreach (RailClassificationSleeperItem sleeper in group.SleeperItems)
            {
                for (int i = 0; i < sleeper.SleeperProjections.Length; i++)
                {
                    writer.WriteCsvItem(new ExportSleeperDetectionDataItem(group, sleeper, i));
                }
            }
        }
    }
}

/// <summary>
/// One CSV row: a single projection of one sleeper, found by its index into SleeperProjections.
/// Each property reads through to the group and sleeper when it is accessed.
/// </summary>
internal record ExportSleeperDetectionDataItem(RailClassificationSleeperGroup Group, RailClassificationSleeperItem Sleeper, int ProjectionIndex)
{
    public int TrackIndex => Group.TrackIndex;
    public int SleeperIndex => Sleeper.SleeperIndex;
    private Brimeto.Rw.Core.Track.ITrackProjectionResult Projection => Sleeper.SleeperProjections[ProjectionIndex];
    public double LocalStation => Projection.LocalStation;
    public Brimeto.Rw.Core.VectorMath.Point3D Point => Projection.OriginalPoint;
    public double Lateral => Projection.MeasureOffsetToCenter(true).Lateral;

    /// <summary>
    /// Compares the lateral offset with half the reference gauge. With a gauge of 1.435 the half is
    /// 0.7175, so -0.9 gives 'L', 0.8 gives 'R' and 0.3 gives 'C'. Exactly ±half also gives 'C'.
    /// </summary>
    public char Side
    {
        get
        {
            double lateral = Lateral;
            double halfGauge = Projection.ReferenceGauge / 2;
            return lateral < -halfGauge ? 'L' : lateral > halfGauge ? 'R' : 'C';
        }
    }
}

internal sealed class ExportSleeperDetectionDataWriter : Brimeto.Rw.IO.CsvFiles.Generic.GenericCsvStreamWriter<ExportSleeperDetectionDataItem>
{
    /// <summary>
    /// Sets the header names and column order. The point number joins track, sleeper, projection
    /// index and side, so track 2, sleeper 15, projection 0 on the left gives T2S15.0L. Distance
    /// columns use the export style of the current distance unit system.
    /// </summary>
    private static Brimeto.Rw.IO.CsvFiles.Generic.ICsvExportColumn<ExportSleeperDetectionDataItem>[] Columns(NumberFormatInfo nf)
    {
        var style = Wpf.Core.Localization.UnitsManager.GetAsciiExportStyle(Wpf.Core.Localization.UnitsManager.DistanceUnitSystem);

        return new Brimeto.Rw.IO.CsvFiles.Generic.ICsvExportColumn<ExportSleeperDetectionDataItem>[]
        {
            new Brimeto.Rw.IO.CsvFiles.Generic.StringExportColumn<ExportSleeperDetectionDataItem>(
                "PtNo",
                x => $"T{x.TrackIndex}S{x.SleeperIndex}.{x.ProjectionIndex}{x.Side}"
                ),
            new Brimeto.Rw.IO.CsvFiles.Generic.DoubleExportColumn<ExportSleeperDetectionDataItem>(
                "Easting",
                style,
                nf,
                x => x.Point.X
                ),
            new Brimeto.Rw.IO.CsvFiles.Generic.DoubleExportColumn<ExportSleeperDetectionDataItem>(
                "Northing",
                style,
                nf,
                x => x.Point.Y
                ),
            new Brimeto.Rw.IO.CsvFiles.Generic.DoubleExportColumn<ExportSleeperDetectionDataItem>(
                "Elevation",
                style,
                nf,
                x => x.Point.Z
                ),
            new Brimeto.Rw.IO.CsvFiles.Generic.StringExportColumn<ExportSleeperDetectionDataItem>(
                "TrackIndex",
                x => x.TrackIndex.ToString(nf)
                ),
            new Brimeto.Rw.IO.CsvFiles.Generic.StringExportColumn<ExportSleeperDetectionDataItem>(
                "SleeperIndex",
                x => x.SleeperIndex.ToString(nf)
                ),
            new Brimeto.Rw.IO.CsvFiles.Generic.DoubleExportColumn<ExportSleeperDetectionDataItem>(
                "LocalStation",
                style,
                nf,
                x => x.LocalStation
                ),
            new Brimeto.Rw.IO.CsvFiles.Generic.DoubleExportColumn<ExportSleeperDetectionDataItem>(
                "Lateral",
                style,
                nf,
                x => x.Lateral
                ),
        };
    }
        
    public ExportSleeperDetectionDataWriter(string filename, NumberFormatInfo nf, char columnSeparator)
        : base(filename, Columns(nf))
    {
        // The separator is assigned before WriteHeader runs, so the header is written with the
        // configured value already in place.
        FieldSeparator = columnSeparator;
        WriteHeader(asComment: true);
    }
}
