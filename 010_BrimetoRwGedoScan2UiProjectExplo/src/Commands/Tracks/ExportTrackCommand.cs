/*
 * Turns a track selected in the project tree into a file, in the format carried by the command
 * parameter. DoExecute reads the track and its name through delegates captured at construction,
 * picks the format and the save-dialog filter, asks for a target file, then hands off to one
 * writer method per format. Most writer methods read step size, rounding, delimiter and number
 * format from the application settings at call time. When the parameter is itself a track node,
 * the distance export is forced and that node becomes the compared track. The recorder export
 * merges evenly stepped stations with annotated and registered points in chainage order, while the
 * D1D2 path writes the track to a temporary file and runs an external filter executable on it.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using log4net;
using netDxf;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.Generic.Annotations;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.IO.CsvFiles.Track;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.IO.Track;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv;
using Brimeto.Rw.Wpf.Core.Windows.TrackCoordinateExportOptions;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks;

/// <summary>
/// Command bound to one track node; the two constructors differ only in whether an analysis is
/// captured for registered points.
/// </summary>
public class ExportTrackCommand : CommandBase
{
    /// <summary>
    /// Upper limit, in the units of the spline's Length2D, for the mean spacing of reference spline
    /// data points that the D1D2 export accepts; a rounded spacing of 0.30 passes and 0.31 is
    /// refused.
    /// </summary>
    private readonly double _maxTrackPointDistance = 0.300;
    /// <summary>
    /// Delegates rather than stored values, so each execution reads the node's current track and
    /// header instead of those present at construction.
    /// </summary>
    private readonly Func<BSplineTrack> _getTrackFunc;
    private readonly Func<string> _getTrackNameFunc;
    /// <summary>
    /// Set only by the linked-track constructor; for a plain track node it stays null and the
    /// recorder export adds no registered points.
    /// </summary>
    private readonly IAnalysis3D? _analysis3D;

    public ExportTrackCommand(TrackNodeViewModel trackNode)
    {
        ArgumentNullException.ThrowIfNull(trackNode);

        _getTrackFunc = () => trackNode.Track;
        // A missing header becomes an empty string, so the name passed to the dialogs and writers
        // is never null.
        _getTrackNameFunc = () => trackNode.Header ?? string.Empty;
        ListenToAppArmorChanges();
    }

    public ExportTrackCommand(LinkedTrackNodeViewModel trackNode)
    {
        ArgumentNullException.ThrowIfNull(trackNode);

        _getTrackFunc = () => trackNode.Track;
        _getTrackNameFunc = () => trackNode.Header ?? string.Empty;
        // The node's parent analysis supplies the registered point list that GetExtraPoints
        // projects onto the track.
        _analysis3D = trackNode.Parent;
        ListenToAppArmorChanges();
    }

    public override bool CanExecute(object parameter)
    {
        // Enabled when either the edit or the read authorization level passes.
        return AppArmor.Check((uint)AppAuthorizationLevel.EditData) ||
               AppArmor.Check((uint)AppAuthorizationLevel.ReadData);
    }

    protected override void DoExecute(object parameter)
    {
        // Both values are read through the delegates at execution time; a null track ends the
        // command before any dialog is shown.
        var track = _getTrackFunc();
        var trackName = _getTrackNameFunc();

        BSplineTrack? nodeTrack = null;
        var nodtTrackName = string.Empty;

        if (track is null)
        {
            return;
        }

        // Any parameter that is not an export format falls back to the coordinate export.
        var format = GetFormat(parameter);

        // A track node as parameter overrides the format: its track becomes the compared track and
        // its header the second name, both used only by the TrackDistance branch.
        if (parameter is TrackNodeViewModel node)
        {
            format = ExportTrackFormat.TrackDistance;
            nodeTrack = node.Track;
            nodtTrackName = node.Header;
        }

        var fileFilter = GetFileFilter(format);

        // Checked before the file dialog, so the user is not asked for a file name for a recorder
        // export that cannot handle a chainage line with station equations.
        if (track.ChainageLine.HasStationEquations && format == ExportTrackFormat.GedoTrackDataFile)
        {
            var header = Localizer.Get("Common/Error");
            Dialogs.Show(Localizer.Get("StationEquationsAreNotSupportedForGtdError/Message"), header);
            return;
        }

        // Cancelling the save dialog returns without writing anything; the track name is passed in
        // along with the filter.
        if (!ExportDialog.ExportFile(fileFilter, trackName, out var filename))
        {
            return;
        }

        // Two display styles from the current distance unit system, one for the Distance unit type
        // and one for DeltaX; the writers receive them as the large and small styles.
        var unitSystem = UnitsManager.DistanceUnitSystem;
        var largeStyle = UnitsManager.GetAsciiExportStyle(unitSystem, UnitType.Distance);
        var smallStyle = UnitsManager.GetAsciiExportStyle(unitSystem, UnitType.DeltaX);

        switch (format)
        {
            case ExportTrackFormat.AlmostCompleteTrack:
                {
                    var dialog = new TrackCoordinateExportOptionsDialog(track);
                    // ShowDialog returns a nullable bool; negation keeps null as null and the
                    // coalescing turns it into true, so both a false and a null result cancel the
                    // export.
                    if (!dialog.ShowDialog() ?? true)
                    {
                        return;
                    }

                    WriteAlmostCompleteTrack(dialog, track, filename, unitSystem, largeStyle, smallStyle);
                }

                break;

            case ExportTrackFormat.DbFormat:
                WriteGiCTrack(track, filename, unitSystem, largeStyle, smallStyle);
                break;

            case ExportTrackFormat.GaugeCantAndTwist:
                WriteGaugeCantTwist(track, trackName, filename, unitSystem, largeStyle);
                break;

            case ExportTrackFormat.GedoTrackDataFile:
                WriteGedoTrackData(track, trackName, _analysis3D, filename);
                break;

            case ExportTrackFormat.GedoTrackBinary:
                // Binary serialization of the whole track with no sampling; the stream is disposed
                // before the break.
                using (Stream stream = File.Create(filename))
                {
                    BSplineTrack.ToStream(track, stream);
                }

                break;

            case ExportTrackFormat.Dxf:
                WriteDxf(track, filename);
                break;

            case ExportTrackFormat.D1D2:
                WriteD1D2(track, filename, largeStyle);
                break;

            case ExportTrackFormat.TrackDistance:
                {
                    var dialog = new TrackCoordinateExportOptionsDialog(track);
                    if (!dialog.ShowDialog() ?? true)
                    {
                        return;
                    }

                    WriteTrackDistance(dialog, track, nodeTrack, trackName, nodtTrackName, filename, largeStyle,
                        smallStyle);
                }

                break;

            case ExportTrackFormat.UserDefined:
                {
                    var dialog = new ExportGenericCsvDialog(
                        ProfileService.CommonExportDirectory,
                        ProfileService.UserExportDirectory,
                        track);
                    if (!dialog.ShowDialog() ?? true)
                    {
                        return;
                    }

                    WriteUserDefinedExport(dialog, track, trackName, filename);
                }

                break;
            default:
                // Reached only for enum values that have no branch here.
                throw new NotSupportedException(format.ToString());
        }
    }

    private static ExportTrackFormat GetFormat(object parameter)
    {
        if (parameter is ExportTrackFormat value)
        {
            return value;
        }

        return ExportTrackFormat.AlmostCompleteTrack;
    }

    /// <summary>
    /// Every format maps to a save-dialog filter; an undefined value throws here, before the export
    /// switch is reached.
    /// </summary>
    private static string GetFileFilter(ExportTrackFormat format)
    {
        return format switch
        {
            ExportTrackFormat.AlmostCompleteTrack => "Comma Separated Files|*.csv",
            ExportTrackFormat.DbFormat => "Comma Separated Files|*.csv",
            ExportTrackFormat.GaugeCantAndTwist => "Comma Separated Files|*.csv",
            ExportTrackFormat.GedoTrackDataFile => "GEDO Rec Track Data|*.gtd",
            ExportTrackFormat.GedoTrackBinary => "GEDO Track Geometry|*.track",
            ExportTrackFormat.Dxf => "DXF file|*.dxf",
            ExportTrackFormat.D1D2 => "Comma Separated File|*.csv",
            ExportTrackFormat.TrackDistance => "Comma Separated Files|*.csv",
            ExportTrackFormat.UserDefined => "Comma Separated File|*.csv",
            _ => throw new ArgumentOutOfRangeException(nameof(format), format, null)
        };
    }

    /// <summary>
    /// The rail-point delegates chosen in the options dialog feed the coordinate provider, so the
    /// dialog's choices decide which left, centre and right points are written in each row.
    /// </summary>
    private static void WriteAlmostCompleteTrack(TrackCoordinateExportOptionsDialog dialog, BSplineTrack track, string filename,
        DistanceUnitSystem unitSystem, UnitDisplayStyle largeStyle, UnitDisplayStyle smallStyle)
    {
        var (delimiter, sharpNumberFormat) = AppSettings.Default.GetCsvExportSettings();
        var stepSize = AppSettings.Default.ExportStepSize;
        var round = AppSettings.Default.ExportRoundToNextMultiple;
        var coordinateProvider = new TrackCoordinateProvider(
            dialog.LeftRailFunc,
            dialog.MidPointFunc,
            dialog.RightRailFunc);
        var stationFormat = WpfCoreSettings.Default.GlobalStationFormat;

        using var writer = new TrackWriter(
            coordinateProvider,
            filename,
            unitSystem,
            largeStyle,
            smallStyle,
            delimiter,
            sharpNumberFormat,
            stationFormat);

        // Auto flush is switched off so rows are buffered; the explicit Flush writes them out
        // before the writer is disposed.
        writer.AutoFlush = false;
        writer.WriteTrack(track, stepSize, round);
        writer.Flush();
    }

    /// <summary>
    /// Uses the same CSV settings as the coordinate export but has no coordinate provider and no
    /// station format.
    /// </summary>
    private static void WriteGiCTrack(BSplineTrack track, string filename,
        DistanceUnitSystem unitSystem, UnitDisplayStyle largeStyle, UnitDisplayStyle smallStyle)
    {
        var (delimiter, sharpNumberFormat) = AppSettings.Default.GetCsvExportSettings();
        var stepSize = AppSettings.Default.ExportStepSize;
        var round = AppSettings.Default.ExportRoundToNextMultiple;

        using var writer = new GiCTrackWriter(
            filename,
            unitSystem,
            largeStyle,
            smallStyle,
            delimiter,
            sharpNumberFormat);

        writer.AutoFlush = false;
        writer.WriteTrack(track, stepSize, round);
        writer.Flush();
    }

    private static void WriteGaugeCantTwist(BSplineTrack track, string trackName, string filename,
        DistanceUnitSystem unitSystem, UnitDisplayStyle largeStyle)
    {
        var (delimiter, sharpNumberFormat) = AppSettings.Default.GetCsvExportSettings();
        var twistBase = AppSettings.Default.TwistBase;
        var stepSize = AppSettings.Default.ExportStepSize;
        var stationFormat = WpfCoreSettings.Default.GlobalStationFormat;
        var round = AppSettings.Default.ExportRoundToNextMultiple;

        // Twist base, step size and rounding go into the constructor, so WriteTrack needs only the
        // track and its name.
        using var writer = new GaugeCantTwistWriter(
            filename,
            unitSystem,
            largeStyle,
            twistBase,
            stepSize,
            round,
            delimiter,
            sharpNumberFormat,
            stationFormat);
        writer.WriteTrack(track, trackName);
    }

    /// <summary>
    /// Samples the track from its local begin station in fixed steps, numbering rows from 1, and
    /// always ends on a row at the exact end station. With begin 0, end 10 and step 3, rows 1 to 5
    /// fall at 0, 3, 6, 9 and 10.
    /// </summary>
    private static void WriteGedoTrackData(BSplineTrack track, string trackName, IAnalysis3D? analysis3D, string filename)
    {
        var step = AppSettings.Default.ExportStepSize;
        var recFile = new RecTrackData(track.ReferenceGauge, track.BaseCant, trackName);
        var currentStation = track.LocalBeginStation;
        var end = track.LocalEndStation;
        var journeyLength = end - currentStation;

        // A track no longer than one step throws instead of writing; a 10 m track with a 10 m step
        // fails because 10 <= 10.
        if (journeyLength <= step)
        {
            throw new InvalidOperationException(string.Format(NumberFormatInfo.InvariantInfo,
                "track length {0:F3}m is too short for export step size {1:F3}m", journeyLength, step));
        }

        // Extra points are enumerated and sorted by chainage once, then consumed from the front as
        // the sampling passes them.
        var extraPoints = new Queue<RecTrackDataRow>(GetExtraPoints(track, analysis3D).OrderBy(o => o.Chainage));

        int i = 1;
        var isLastStation = false;
        do
        {
            // The first station at or past the end is clamped to the end and flagged, so the loop
            // writes that row and then stops.
            if (currentStation >= end)
            {
                currentStation = end;
                isLastStation = true;
            }

            var ti = track.EvaluateAtLocalStation(currentStation);
            var code = string.Empty;

            var center = ti.TrackCenter;
            var gauge = ti.Gauge;
            var stationValue = GetSimpleStation(ti);

            var currentRow = new RecTrackDataRow(i.ToString(), code, center.X, center.Y, center.Z,
                gauge, ti.Inclination, stationValue, ti.HeightReferenceRail, ti.PositionReferenceRail);

            // Extra points at or before the current row's chainage are added ahead of it. The i >
            // 1 guard keeps sampled row 1 first, so points before the begin station come right
            // after it.
            while (i > 1 && extraPoints.TryPeek(out var row) && row.Chainage <= currentRow.Chainage)
            {
                recFile.Add(row);
                extraPoints.Dequeue();
            }

            recFile.Add(currentRow);
            i++;
            currentStation += step;
        } while (!isLastStation);

        // Extra points beyond the last sampled chainage are appended in order.
        while (extraPoints.Count > 0)
        {
            recFile.Add(extraPoints.Dequeue());
        }

        // File.Create replaces an existing file of the same name.
        using var fs = File.Create(filename);
        recFile.Save(fs);
    }

    /// <summary>
    /// Lazily yields rows for named annotation points first, then for registered points projected
    /// onto the track. A registered point whose number matches an annotation name, or an earlier
    /// registered point's number, is dropped.
    /// </summary>
    private static IEnumerable<RecTrackDataRow> GetExtraPoints(BSplineTrack track, IAnalysis3D? analysis3D)
    {
        var namesAlreadyProcessed = new HashSet<string>();

        // Only the first annotation metadata item is read; without one, no annotation points are
        // added.
        var lines = track.Metadata.GenericItems.OfType<TrackAnnotationMetadata>().FirstOrDefault();
        var points = lines?.Annotations.OfType<TrackPointAnnotation>() ?? Array.Empty<TrackPointAnnotation>();

        // Use the named points first
        foreach (var point in points.OrderBy(o => o.LocalStation))
        {
            // Annotations whose station cannot be evaluated on the track are skipped and do not
            // reserve their name.
            if (!track.TryEvaluateAtLocalStation(point.LocalStation, out var ti))
            {
                continue;
            }

            var center = ti.TrackCenter;
            var stationValue = GetSimpleStation(ti);
            yield return new RecTrackDataRow(point.Name, point.Code, center.X, center.Y, center.Z,
                ti.Gauge, ti.Inclination, stationValue, ti.HeightReferenceRail, ti.PositionReferenceRail);

            namesAlreadyProcessed.Add(point.Name);
        }

        // Add registered points
        var details = analysis3D?.RegisteredPointList?.RegisteredPoints?.ToArray() ?? Array.Empty<RegisteredPoint>();
        foreach (var detail in details)
        {
            // Do not export a point, if already exported by the track itself
            if (!track.TryProject(true, detail.Point, true, out var ti) ||
                !namesAlreadyProcessed.Add(detail.PointNumber))
            {
                continue;
            }

            var center = ti.TrackCenter;
            var stationValue = GetSimpleStation(ti);
            yield return new RecTrackDataRow(detail.PointNumber, detail.Code, center.X, center.Y, center.Z,
                ti.Gauge, ti.Inclination, stationValue, ti.HeightReferenceRail, ti.PositionReferenceRail);
        }
    }

    /// <summary>
    /// Builds a drawing of three 3D polylines for left rail, centre and right rail, sampled at the
    /// export step size, and saves it in metres.
    /// </summary>
    private static void WriteDxf(BSplineTrack track, string fileName)
    {
        if (track is null || fileName is null)
        {
            return;
        }

        var dxf = new DxfDocument();
        // Drawing and image units are metres, with decimal length units shown to three places.
        dxf.DrawingVariables.AcadVer = DxfVersion.AutoCad2018;
        dxf.RasterVariables.Units = netDxf.Units.ImageUnits.Meters;
        dxf.DrawingVariables.InsUnits = netDxf.Units.DrawingUnits.Meters;
        dxf.DrawingVariables.LUnits = netDxf.Units.LinearUnitType.Decimal;
        dxf.DrawingVariables.LUprec = 3;

        // Layer names come from localized strings, so the names in the file follow the UI
        // language.
        var layerLeft =
            new Layer($"{Localizer.Get("Common/LeftRail")}")
            {
                Color = AciColor.Green
            };
        var layerMid =
            new Layer($"{Localizer.Get("Common/TrackCenter")}")
            {
                Color = AciColor.Yellow
            };
        var layerRight =
            new Layer($"{Localizer.Get("Common/RightRail")}")
            {
                Color = AciColor.Red
            };

        layerLeft.Lineweight = Lineweight.Default;
        layerMid.Lineweight = Lineweight.Default;
        layerRight.Lineweight = Lineweight.Default;

        dxf.Layers.Add(layerRight);
        dxf.Layers.Add(layerMid);
        dxf.Layers.Add(layerRight);

        var left = new List<Vector3>();
        var mid = new List<Vector3>();
        var right = new List<Vector3>();

        var step = AppSettings.Default.ExportStepSize;
        // Sampling goes through the same generator used by the CSV writer, with its flag set to
        // false.
        foreach (var ti in TrackWriter.GenerateData(track, step, false))
        {
            // Rail lines use the inner-edge positions, not the references chosen in the CSV export
            // dialogs.
            left.Add(new Vector3(
                ti.LeftRailAtInnerEdge.X,
                ti.LeftRailAtInnerEdge.Y,
                ti.LeftRailAtInnerEdge.Z));
            mid.Add(new Vector3(
                ti.TrackCenter.X,
                ti.TrackCenter.Y,
                ti.TrackCenter.Z));
            right.Add(new Vector3(
                ti.RightRailAtInnerEdge.X,
                ti.RightRailAtInnerEdge.Y,
                ti.RightRailAtInnerEdge.Z));
        }

        var lineLeft = new Polyline3D(left);
        var lineMid = new Polyline3D(mid);
        var lineRight = new Polyline3D(right);

        lineLeft.Layer = layerLeft;
        lineMid.Layer = layerMid;
        lineRight.Layer = layerRight;

        dxf.Entities.Add(lineLeft);
        dxf.Entities.Add(lineMid);
        dxf.Entities.Add(lineRight);

        // The view is centred on the first centre point, so at least one sample must have been
        // generated.
        dxf.Viewport.ViewCenter = new Vector2(
            mid[0].X,
            mid[0].Y);

        dxf.Save(fileName);
    }

    /// <summary>
    /// Refuses tracks whose spline points are too far apart, then writes the track to a temporary
    /// binary file, runs the external filter with the result file and CSV separators as arguments,
    /// reports the outcome and deletes the temporary file.
    /// </summary>
    private void WriteD1D2(BSplineTrack track, string filename, UnitDisplayStyle largeStyle)
    {
        var distance = GetImsScanTrackPointDistance(track);

        // With a spline length of 150 and 500 data points the spacing is 0.30 and passes; 160 over
        // 500 gives 0.32 and shows the error.
        if (distance > _maxTrackPointDistance)
        {
            var title = Localizer.Get("ProjectExplorer/ExportTrackCommand/ErrorImsScanTrackPointDistanceTitle");
            var message = Localizer.Get("ProjectExplorer/ExportTrackCommand/ErrorImsScanTrackPointDistanceMessage");
            Logger.Info($@"Ims scan track point distance to large: {distance}");
            Dialogs.Show(message, title);

            return;
        }

        // The filter executable is expected in the application's base directory; if it is missing,
        // the user sees an error and nothing is written.
        var exePath = Path.Combine(AppContext.BaseDirectory, "Datafilter.exe");
        if (!File.Exists(exePath))
        {
            var title = Localizer.Get("ProjectExplorer/ExportTrackCommand/ErrorTitle");
            var message = Localizer.Get("ProjectExplorer/ExportTrackCommand/ErrorMessage",
                largeStyle.FormatWithUnit(0.25));
            Logger.Error("No Datafilter.exe found");
            Dialogs.Show(message, title);

            return;
        }

        var processInfo = new ProcessStartInfo(exePath)
        {
            CreateNoWindow = true
        };

        // Fixed file name in the temp folder, so each export overwrites the previous temporary
        // track.
        var trackFilename = Path.GetTempPath() + "D1D2.track";
        using var fileStream = File.Create(trackFilename);
        BSplineTrack.ToStream(track, fileStream);
        // Closed here so the contents are written out before the external process opens the file.
        fileStream.Close();

        if (!File.Exists(trackFilename))
        {
            var title = Localizer.Get("ProjectExplorer/ExportTrackCommand/ErrorTitle");
            var message = Localizer.Get("ProjectExplorer/ExportTrackCommand/ErrorMessage",
                largeStyle.FormatWithUnit(0.25));
            Logger.Error("No track file not found");
            Dialogs.Show(message, title);

            return;
        }

        var (delimiter, sharpNumberFormat) = AppSettings.Default.GetCsvExportSettings();

        // Paths are quoted to allow spaces; the decimal separator comes from the export number
        // format and the point separator is the CSV delimiter.
        processInfo.Arguments =
            $"--datafile \"{trackFilename}\" " +
            $"--resultfile \"{filename}\" " +
            $"--decimalseparator \"{sharpNumberFormat.NumberDecimalSeparator}\" " +
            $"--pointseparator \"{delimiter}\"";

        using var processExe = new System.Diagnostics.Process
        {
            EnableRaisingEvents = true,
            StartInfo = processInfo
        };

        processExe.Start();
        // Waits at most five seconds for the filter to exit.
        var exited = processExe.WaitForExit(TimeSpan.FromSeconds(5));

        // The success dialog is chosen when the process exited within the wait with exit code 0;
        // otherwise the error dialog is shown and logged.
        if (exited && processExe.ExitCode == 0)
        {
            var title = Localizer.Get("ProjectExplorer/ExportTrackCommand/SuccessTitle");
            Dialogs.Show(Localizer.Get("ProjectExplorer/ExportTrackCommand/SuccessMessage"), title,
                icon: MessageBoxImage.Information);
        }
        else
        {
            var title = Localizer.Get("ProjectExplorer/ExportTrackCommand/ErrorTitle");
            var message = Localizer.Get("ProjectExplorer/ExportTrackCommand/ErrorMessage");
            Logger.Info("No respond from the Datafilter.exe");
            Dialogs.Show(message, title);
            if (!exited)
            {
                processExe.Kill();
                processExe.WaitForExit();
            }
        }

        // The temporary track file is removed whichever dialog was shown.
        if (File.Exists(trackFilename))
        {
            File.Delete(trackFilename);
        }
    }

    /// <summary>
    /// Reached only when the command parameter was a track node, which supplies the compared track
    /// and its name; the null-forgiving operators rely on that.
    /// </summary>
    private void WriteTrackDistance(TrackCoordinateExportOptionsDialog dialog, BSplineTrack referenceTrack,
        BSplineTrack? comparedTrack, string? referenceTrackName, string? comparedTrackName,
        string filename, UnitDisplayStyle largeStyle, UnitDisplayStyle smallStyle)
    {
        var (delimiter, sharpNumberFormat) = AppSettings.Default.GetCsvExportSettings();
        var stepSize = AppSettings.Default.ExportStepSize;
        var projectName = GedoScan2Project.Current.ProjectName;
        var stationFormat = WpfCoreSettings.Default.GlobalStationFormat;

        // Only the first character of the configured delimiter is passed to this writer.
        using var writer = new TrackDistanceWriter(
            referenceTrackName!,
            referenceTrack.TrackSource.ToString(),
            comparedTrackName!,
            comparedTrack!.TrackSource.ToString(),
            projectName,
            filename,
            largeStyle,
            smallStyle,
            columnSeparator: delimiter[0],
            nf: sharpNumberFormat,
            globalStationFormat: stationFormat);

        // The rail-point delegates must be set through InitializeWriter before WriteTrack samples
        // both tracks.
        writer.InitializeWriter(dialog.LeftRailFunc, dialog.MidPointFunc, dialog.RightRailFunc);
        writer.AutoFlush = false;
        writer.WriteTrack(referenceTrack, comparedTrack, stepSize);
        writer.Flush();
    }

    /// <summary>
    /// Writes CSV columns from the template chosen in the dialog, preceded by three comment lines
    /// built here.
    /// </summary>
    private void WriteUserDefinedExport(ExportGenericCsvDialog dialog, BSplineTrack track, string trackName,
        string filename)
    {
        var (delimiter, sharpNumberFormat) = AppSettings.Default.GetCsvExportSettings();
        var stepSize = AppSettings.Default.ExportStepSize;
        var round = AppSettings.Default.ExportRoundToNextMultiple;

        var coordinateProvider = new TrackCoordinateProvider(
            dialog.LeftRailFunc,
            dialog.MidPointFunc,
            dialog.RightRailFunc);
        // Local time formatted with the current culture's short date and time patterns for the
        // first comment line.
        var now = DateTime.Now;
        var firstHeader =
            $"GedoScanOffice2, {Localizer.Get("Common/Track")}: {trackName}, {Localizer.Get("Common/DateTime")}: {now.ToShortDateString()} {now.ToShortTimeString()}";

        // Any reference other than running edge is labelled as middle of head, both here and for
        // the height reference.
        var positionReferenceMessage =
            dialog.RailPositionReference == TrackCoordinateRailReference.RunningEdge
                ? Localizer.Get("TrackCoordinateExportOptionsDialog/RunningEdge")
                : Localizer.Get("TrackCoordinateExportOptionsDialog/MiddleOfHead");
        var heightReferenceMessage =
            dialog.RailHeightReference == TrackCoordinateRailReference.RunningEdge
                ? Localizer.Get("TrackCoordinateExportOptionsDialog/RunningEdge")
                : Localizer.Get("TrackCoordinateExportOptionsDialog/MiddleOfHead");

        // Each reference line is written as a localized label, an equals sign, then the localized
        // reference name.
        var positionReferenceMessageText =
            Localizer.Get("TrackCoordinateExportOptionsDialog/HorizontalReferenceForRailPoints") +
            "=" + positionReferenceMessage;
        var heightReferenceMessageText =
            Localizer.Get("TrackCoordinateExportOptionsDialog/VerticalReferenceForRailPoints") +
            "=" + heightReferenceMessage;
        var comments = new[] {firstHeader, positionReferenceMessageText, heightReferenceMessageText};

        // Header text and column definitions come from the selected template; the columns are
        // copied into an array.
        using var writer = new UserDefinedTrackWriter(
            coordinateProvider,
            filename,
            delimiter,
            sharpNumberFormat,
            dialog.SelectedTemplate.ExportHeaders,
            dialog.SelectedTemplate.Columns.ToArray(),
            comments);

        writer.AutoFlush = false;
        writer.WriteTrack(track, stepSize, round);
        writer.Flush();
    }

    /// <summary>
    /// Recorder rows carry the internal station value of the evaluated point, not a formatted
    /// chainage.
    /// </summary>
    private static double GetSimpleStation(ITrackInfo ti)
    {
        return ti.InternalStation;
    }

    /// <summary>
    /// Mean 2D spacing of the reference spline's data points, rounded to two decimals before
    /// WriteD1D2 compares it with the limit; a length of 150.0 over 500 points gives 0.30.
    /// </summary>
    private double GetImsScanTrackPointDistance(BSplineTrack track)
    {
        var line = track.LocalTrack.ReferenceSpline;
        var length = line.Length2D();
        var dataPoints = line.NumDataPoints;
        return Math.Round(length / dataPoints, 2);
    }
}
