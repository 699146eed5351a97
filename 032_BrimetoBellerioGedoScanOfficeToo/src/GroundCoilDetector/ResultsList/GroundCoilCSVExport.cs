/*
 * Writes ground coil detection results as comma-separated text to a stream, one header row and
 * then one row per container, with 26 columns in a fixed order. GetColumns builds the column list
 * before the base writer exists, reading the current distance unit system once so that every row
 * of one export shares the same units. The chosen measurement reference is fixed per export and
 * repeated in every row. The lateral and height offset columns read the container's Offset, so
 * they hold whatever SetOffset last stored, while the track columns come from ExportMeasurement.
 */
using System;
using System.Globalization;
using System.IO;
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.IO.CsvFiles.Generic;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ResultsList;

/// <summary>
/// Rows are GroundCoilDetectionResultContainer items, and each column is a lambda that pulls one
/// value out of a container.
/// </summary>
internal sealed class GroundCoilCsvExport : GenericCsvStreamWriter<GroundCoilDetectionResultContainer>
{
    /// <summary>
    /// A comma separates fields, which is why the numbers must never use a comma as their decimal
    /// mark.
    /// </summary>
    private const char ColumnSeparator = ',';

    /// <summary>
    /// Invariant formatting always writes a point as the decimal mark, whatever the user's culture,
    /// so a value such as 12.5 cannot split into two fields.
    /// </summary>
    private static readonly IFormatProvider Nf = NumberFormatInfo.InvariantInfo;

    /// <summary>
    /// Static because it runs inside the constructor's base call, before the instance exists.
    /// </summary>
    private static ICsvExportColumn<GroundCoilDetectionResultContainer>[] GetColumns(
        MeasurementReference measurementReference)
    {
        // The unit system is read here, once per export, so changing it later does not affect a
        // writer that is already open.
        var format = UnitsManager.DistanceUnitSystem;
        // The large unit is used for coordinates, chainage, gauge and every offset.
        var longUnit = UnitsManager.GetAsciiExportStyle(format, UnitType.Large);
        // The small unit is used only for the cant column.
        var shortUnit = UnitsManager.GetAsciiExportStyle(format, UnitType.Small);

        // Array order is the column order in both the header and the rows; the header names are
        // the file format, so renaming or moving one changes the output.
        return
        [
            new StringExportColumn<GroundCoilDetectionResultContainer>("PtNo.", s => s.Name),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("Easting", longUnit, Nf, s=> s.Result.X),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("Northing", longUnit, Nf, s=> s.Result.Y),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("Elevation",longUnit, Nf, s=> s.Result.Z),
            new StringExportColumn<GroundCoilDetectionResultContainer>("TrackName", s => s.ExportMeasurement.TrackName),
            new StringExportColumn<GroundCoilDetectionResultContainer>("Chainage", s => s.ExportMeasurement.GlobalStation.Format(GlobalStationFormat.Adaptive, longUnit, Nf, false)),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("Cant", shortUnit, Nf, s => s.ExportMeasurement.SignedCant),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("Gauge", longUnit, Nf, s => s.ExportMeasurement.Gauge),
            new StringExportColumn<GroundCoilDetectionResultContainer>("ReferenceType", _ => measurementReference.ToString()),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("LateralPerp", longUnit, Nf, s => s.Offset.Lateral),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("HeightPerp", longUnit, Nf, s => s.Offset.Height),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("NearLateralPerp", longUnit, Nf, s => s.ExportMeasurement.NearOffsetPerpendicular.Lateral),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("NearHeightPerp", longUnit, Nf, s => s.ExportMeasurement.NearOffsetPerpendicular.Height),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("NearLateralVUp", longUnit, Nf, s => s.ExportMeasurement.NearOffsetVerticalUp.Lateral),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("NearHeightVUp", longUnit, Nf, s => s.ExportMeasurement.NearOffsetVerticalUp.Height),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("HeightRefRailDifference", longUnit, Nf, s => s.ExportMeasurement.HeightOffsetToGradient),
            new StringExportColumn<GroundCoilDetectionResultContainer>("HeightRefRail", s => RegisteredPointsWriterBase.Format(s.ExportMeasurement.HeightRefRail)),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("LeftRailEasting", longUnit, Nf, s => s.ExportMeasurement.LeftRailAtInnerEdge.X),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("LeftRailNorthing", longUnit, Nf, s => s.ExportMeasurement.LeftRailAtInnerEdge.Y),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("LeftRailElevation", longUnit, Nf, s => s.ExportMeasurement.LeftRailAtInnerEdge.Z),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("TrackCenterEasting", longUnit, Nf, s => s.ExportMeasurement.TrackCenter.X),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("TrackCenterNorthing", longUnit, Nf, s => s.ExportMeasurement.TrackCenter.Y),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("TrackCenterElevation", longUnit, Nf, s => s.ExportMeasurement.TrackCenter.Z),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("RightRailEasting", longUnit, Nf, s => s.ExportMeasurement.RightRailAtInnerEdge.X),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("RightRailNorthing", longUnit, Nf, s => s.ExportMeasurement.RightRailAtInnerEdge.Y),
            new DoubleExportColumn<GroundCoilDetectionResultContainer>("RightRailElevation", longUnit, Nf, s => s.ExportMeasurement.RightRailAtInnerEdge.Z),
        ];
    }

    /// <summary>
    /// The measurement reference is captured by the ReferenceType column, so each export is tied to
    /// a single reference.
    /// </summary>
    internal GroundCoilCsvExport(Stream stream, MeasurementReference measurementReference
        ) : base(stream, GetColumns(measurementReference))
    {
        // Set before the header is written so that the header uses the same separator as the rows.
        FieldSeparator = ColumnSeparator;
        // Called in the constructor, so the header comes before any row that is written later.
        WriteHeader();
    }
}
