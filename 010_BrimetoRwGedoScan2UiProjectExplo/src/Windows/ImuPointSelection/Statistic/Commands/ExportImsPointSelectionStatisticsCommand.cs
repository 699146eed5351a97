/*
 * Writes the statistics rows to a CSV file the user picks, one line per point, ordered by internal
 * station. The command is available while the list has rows. On execution it asks for a path,
 * reads the separator and number format from application settings, and streams the rows through a
 * nested writer. That writer builds its columns once from the current distance unit system and
 * localized labels. It writes the header on construction and formats each point through the column
 * accessors.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.IO.CsvFiles.Generic;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Commands;

internal class ExportImsPointSelectionStatisticsCommand : CommandBase
{
    private readonly PointStatisticsListViewModel _vm;

    public ExportImsPointSelectionStatisticsCommand(PointStatisticsListViewModel? vm)
    {
        _vm = vm ?? throw new ArgumentNullException(nameof(vm));
        // CanExecute depends only on whether rows exist, so the row count is the value listened
        // on.
        ListenOn(vm.StatisticsList, list => list.Count);
    }

    public ObservableCollection<PointStatistics> StatisticsList => _vm.StatisticsList;

    public override bool CanExecute(object? parameter)
    {
        return StatisticsList.Any();
    }

    protected override void DoExecute(object? parameter)
    {
        // A Window passed as parameter becomes the dialog owner; anything else falls back to the
        // application main window.
        var owner = parameter as Window ?? Application.Current.MainWindow;
        // Cancelling the save dialog ends the command before any settings are read or any file is
        // touched.
        if (!ExportDialog.ExportFile("Comma Separated File|*.csv", out var path, owner))
            return;

        var (sep, nf) = AppSettings.Default.GetCsvExportSettings();

        // The writer takes a single char separator, so an empty or multi-character setting is
        // rejected before the file is created.
        if (sep.Length != 1)
            throw new ArgumentException(sep);
        // File.Create overwrites an existing file. The using declarations dispose the writer
        // before the stream when the method ends.
        using var f = File.Create(path);
        using var writer = new HelmertStatisticsCsvExport(f, sep[0], nf);
        // Rows are sorted by TrackInternalStation only for the export; the bound collection keeps
        // its order.
        foreach (var item in StatisticsList.OrderBy(o => o.TrackInternalStation))
            writer.WriteCsvItem(item);
    }

    private sealed class HelmertStatisticsCsvExport : GenericCsvStreamWriter<PointStatistics>
    {
        /// <summary>
        /// The comment qualifier and field separator are set before WriteHeader, so the header line
        /// is written with them.
        /// </summary>
        public HelmertStatisticsCsvExport(Stream stream, char colSep, NumberFormatInfo nf)
            : base(stream, Encoding.UTF8, CreateColumns(nf))
        {
            CommentQualifier = "#";
            FieldSeparator = colSep;
            WriteHeader();
        }

        /// <summary>
        /// Uses the metric style for target sizes and offsets, the base style for coordinates,
        /// stations and track distances, and the angular style for rotations. Each label takes its
        /// unit symbol from the same style that formats its values, so header and numbers agree.
        /// </summary>
        private static ICsvExportColumn<PointStatistics>[] CreateColumns(NumberFormatInfo nf)
        {
            // To not duplicate the unit logic from the statistics grid
            var metricStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Metric);
            var baseStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Base);
            var angleStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Angular);

            var prtNo = Localizer.Get("RegisteredPoints", "PointNumberShort");
            var xLabel = $"{Localizer.Get("Common", "Easting")}[{baseStyle.Unit.Symbol()}]";
            var yLabel = $"{Localizer.Get("Common", "Northing")}[{baseStyle.Unit.Symbol()}]";
            var zLabel = $"{Localizer.Get("Common", "Elevation")}[{baseStyle.Unit.Symbol()}]";
            var stationLabel = $"{Localizer.Get("Common", "Station")}[{baseStyle.Unit.Symbol()}]";
            var targetLengthLabel = $"{Localizer.Get("CheckerBoardDetectionTool", "TargetHeight")}[{metricStyle.Unit.Symbol()}]";
            var targetThicknessLabel = $"{Localizer.Get("CheckerBoardDetectionTool", "TargetThickness")}[{metricStyle.Unit.Symbol()}]";
            var confidenceLabel = $"{Localizer.Get("Common", "Confidence")}[%]";

            var measuredSideLabel = Localizer.Get("Common", "Side");
            var lateralDistanceLabel = $"{Localizer.Get("Common", "LateralDistance")}[{baseStyle.Unit.Symbol()}]";
            var verticalDistanceLabel = $"{Localizer.Get("Common", "VerticalDistance")}[{baseStyle.Unit.Symbol()}]";
            var horizontalOffsetLabel = $"{Localizer.Get("Common", "DeltaStation")}[{metricStyle.Unit.Symbol()}]";
            var verticalOffsetLabel = $"{Localizer.Get("Common", "DeltaLateral")}[{metricStyle.Unit.Symbol()}]";
            var heightOffsetLabel = $"{Localizer.Get("Common", "DeltaHeight")}[{metricStyle.Unit.Symbol()}]";
            var enabledLabel = Localizer.Get("Common", "Enabled");
            // This label puts the base unit symbol directly after the localized text and the
            // metric symbol in brackets.
            var odoErrorLabel = $"{Localizer.Get("ImuPointSynchronizationDialog", "OdometerScale")}{baseStyle.Unit.Symbol()}[{metricStyle.Unit.Symbol()}]";
            var horzRotErrorLabel = $"{Localizer.Get("IMUStatistics", "HorizontalRotation")}[{angleStyle.Unit.Symbol()}]";
            var vertRotErrorLabel = $"{Localizer.Get("IMUStatistics", "VerticalRotation")}[{angleStyle.Unit.Symbol()}]";

            // Array order is the column order in the file. Confidence uses the custom "#" pattern,
            // so it is rounded to a whole number and a value of 0 prints as empty. Side is L for a
            // negative lateral distance and R otherwise, including 0. The Ds, Dq and Dh columns
            // appear twice, first for the values ending in 1 and then for those ending in 2. Both
            // sets reuse the same labels and the Signed formatting option. The enabled, odometer
            // and both rotation columns stay empty for deactivated points.
            ICsvExportColumn<PointStatistics>[] columns =
            {
                new StringExportColumn<PointStatistics>(prtNo, p => p.PointId),
                new DoubleExportColumn<PointStatistics>(xLabel, baseStyle, nf, p => p.ReferencePoint.X),
                new DoubleExportColumn<PointStatistics>(yLabel, baseStyle, nf, p => p.ReferencePoint.Y),
                new DoubleExportColumn<PointStatistics>(zLabel, baseStyle, nf, p => p.ReferencePoint.Z),
                new DoubleExportColumn<PointStatistics>(stationLabel, baseStyle, nf, p => p.TrackInternalStation),
                new DoubleExportColumn<PointStatistics>(targetLengthLabel, metricStyle, nf, p => p.TargetOffsetHeight),
                new DoubleExportColumn<PointStatistics>(targetThicknessLabel, metricStyle, nf, p => p.TargetOffsetLateral),
                new StringExportColumn<PointStatistics>(confidenceLabel, p => p.DetectionConfidencePercent.ToString("#", nf)),
                new DoubleExportColumn<PointStatistics>(lateralDistanceLabel, baseStyle, nf, p => p.TrackMeasuredLateral),
                new DoubleExportColumn<PointStatistics>(verticalDistanceLabel, baseStyle, nf, p => p.TrackMeasuredHeight),
                new StringExportColumn<PointStatistics>(measuredSideLabel, p => p.TrackMeasuredLateral < 0 ? "L" : "R"),
                new DoubleExportColumn<PointStatistics>(horizontalOffsetLabel, metricStyle, nf, p => p.HelmertBlockInfo.Ds1, DoubleExportColumnSpecialNumberFormatting.Signed),
                new DoubleExportColumn<PointStatistics>(verticalOffsetLabel, metricStyle, nf, p => p.HelmertBlockInfo.Dq1, DoubleExportColumnSpecialNumberFormatting.Signed),
                new DoubleExportColumn<PointStatistics>(heightOffsetLabel, metricStyle, nf, p => p.HelmertBlockInfo.Dh1, DoubleExportColumnSpecialNumberFormatting.Signed),
                new DoubleExportColumn<PointStatistics>(horizontalOffsetLabel, metricStyle, nf, p => p.HelmertBlockInfo.Ds2, DoubleExportColumnSpecialNumberFormatting.Signed),
                new DoubleExportColumn<PointStatistics>(verticalOffsetLabel, metricStyle, nf, p => p.HelmertBlockInfo.Dq2, DoubleExportColumnSpecialNumberFormatting.Signed),
                new DoubleExportColumn<PointStatistics>(heightOffsetLabel, metricStyle, nf, p => p.HelmertBlockInfo.Dh2, DoubleExportColumnSpecialNumberFormatting.Signed),
                new StringExportColumn<PointStatistics>(enabledLabel, p => p.IsActivated ? Localizer.CheckMark: string.Empty),
                new StringExportColumn<PointStatistics>(odoErrorLabel,p => p.IsActivated ?  metricStyle.Format(p.OdometerError): string.Empty),
                new StringExportColumn<PointStatistics>(horzRotErrorLabel,p => p.IsActivated ? angleStyle.Format(p.RotationZ) : string.Empty),
                new StringExportColumn<PointStatistics>(vertRotErrorLabel, p => p.IsActivated ? angleStyle.Format(p.RotationX) : string.Empty)
            };

            return columns;
        }
    }
}
