/*
 * Writes a per-metre platform control report to a CSV file and then shows an export summary.
 * ExportAsPlatformReport asks for a file, reads the CSV separator and number format, and hands an
 * open writer to ExportData. ExportData writes the header block, then pulls rows from
 * EnumerateLineReportRows, which steps along the line one metre at a time and calls
 * TryExportDataRow for each step. TryExportDataRow projects each point onto the measured and
 * design tracks and decides the inside or outside rail using the IsDesignRightCurve helpers. It
 * then compares the measured offsets with the norm's expected offsets through
 * GetInsideToleranceString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using System.Windows;
using log4net;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog.PlatFormControlReport
{
    internal static class PlatformControlExport
    {
        /// <summary>
        /// Radius used when the design metadata gives no radius or a radius of exactly zero. It
        /// feeds the norm's offset lookup and is printed in the radius column.
        /// </summary>
        private const double FallbackRadius = 50000;

        private const bool Perpendicular2Gradient = false;

        private const bool Perpendicular2Cant = false;

        /// <summary>
        /// Both style properties are read anew from the current distance unit system on every
        /// access. The small style formats cant and offsets, and the large style formats radius and
        /// station.
        /// </summary>
        private static UnitDisplayStyle SmallStyle
        {
            get
            {
                return UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Small);
            }
        }

        private static UnitDisplayStyle LargeStyle
        {
            get
            {
                return UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Large);
            }
        }

        /// <summary>
        /// Writes the header block, then one CSV row per accepted station in design-station order,
        /// then adds one summary entry. The header's column list must stay in the same order as the
        /// array built in TryExportDataRow.
        /// </summary>
        private static void ExportData(ShapeRepresentation line, ControlReportNorm norm, ILinkedTrack measured, ILinkedTrack design, CsvStreamWriter writer, ExportSummaryViewModel exportSummary, NumberFormatInfo nf)
        {
            UnitDisplayStyle smallStyle = SmallStyle;
            UnitDisplayStyle largeStyle = LargeStyle;
            writer.WriteLine(Localizer.Get("Common/Station") + ":");
            writer.WriteCsvItem(new string[] { Localizer.Get("ExportLinesDialog/TrackTrajectory") + ":", measured.Name });
            writer.WriteCsvItem(new string[] { Localizer.Get("ExportLinesDialog/DesignTrack") + ":", design?.Name ?? "" });
            writer.WriteLine("");
            writer.WriteLine(Localizer.Get("ExportLinesDialog/Measured") + ":");
            writer.WriteCsvItem(new string[] { Localizer.Get("ExportLinesDialog/Date") + ":", DateTime.Now.ToLongDateString() });
            writer.WriteLine("");
            writer.WriteLine(Localizer.Get("ExportLinesDialog/Tolerances"));
            // Tolerances are scaled into the small unit and rounded to whole numbers. With a
            // factor of 1000, a minimum of -0.005 and a maximum of 0.010 print as "-5/10".
            writer.WriteCsvItem(new string[] { Localizer.Get("ExportLinesDialog/Lateral") + ":", $"{smallStyle.Unit.ConversionFactor() * norm.ToleranceLateralMin:0}/{smallStyle.Unit.ConversionFactor() * norm.ToleranceLateralMax:0} {smallStyle.Unit.Symbol()}" });
            writer.WriteCsvItem(new string[] { Localizer.Get("ExportLinesDialog/Height") + ":", $"{smallStyle.Unit.ConversionFactor() * norm.ToleranceHeightMin:0}/{smallStyle.Unit.ConversionFactor() * norm.ToleranceHeightMax:0} {smallStyle.Unit.Symbol()}" });
            writer.WriteLine("");
            writer.WriteCsvItem(new string[] { Localizer.Get("Common/Station") + " Km+m",
                Localizer.Get("RegisteredPoints/PointNumber"),
                Localizer.Get("ExportLinesDialog/MeasuredCant") + " " + smallStyle.Unit.Symbol(),
                Localizer.Get("Common/Radius") + " " + largeStyle.Unit.Symbol(),
                Localizer.Get("ExportLinesDialog/InsiteOutside"),
                Localizer.Get("ExportLinesDialog/MeasuredLateral") + " " + smallStyle.Unit.Symbol(),
                Localizer.Get("ExportLinesDialog/DesignLateral") + " " + smallStyle.Unit.Symbol(),
                Localizer.Get("ExportLinesDialog/LowerLateralTollerance") + " " + smallStyle.Unit.Symbol(),
                Localizer.Get("ExportLinesDialog/UpperLateralTollerance") + " " + smallStyle.Unit.Symbol(),
                Localizer.Get("ExportLinesDialog/InsideTolleranceLateral"),
                Localizer.Get("ExportLinesDialog/OutsideTolleranceLat") + " " + smallStyle.Unit.Symbol(),
                Localizer.Get("ExportLinesDialog/MeasuredHeight") + " " + smallStyle.Unit.Symbol(),
                Localizer.Get("ExportLinesDialog/DesignHeight") + " " + smallStyle.Unit.Symbol(),
                Localizer.Get("ExportLinesDialog/LowerHeightTollerance") + " " + smallStyle.Unit.Symbol(),
                Localizer.Get("ExportLinesDialog/UpperHeightTollerance") + " " + smallStyle.Unit.Symbol(),
                Localizer.Get("ExportLinesDialog/InsideTolleranceHeight"),
                Localizer.Get("ExportLinesDialog/OutsideTolleranceHeight") + " " + smallStyle.Unit.Symbol() });

            // Rows are sorted by the design track's internal station, not by the step along the
            // line, so the file follows the design direction.
            var rows = EnumerateLineReportRows(line, norm, measured, design, nf).OrderBy(i => i.internalStation);

            int index = 0;
            foreach (var dr in rows)
            {
                var dataRow = dr.columns;
                writer.WriteCsvItem(dataRow);
                index++;
            }
            // The loop runs once for each whole metre from 0 up to, but not including, the length,
            // which gives Ceiling(length) steps. For a length of 12.3 that is 13 steps; if 11 rows
            // were written, the summary records 13 with 2 skipped.
            int lineLengthRounded = (int)Math.Ceiling(line.Length);
            exportSummary.Add(lineLengthRounded, lineLengthRounded - index, LineExportStatus.Success, line.Name);
        }

        /// <summary>
        /// Lazily yields one candidate row per metre. Steps where projection fails are dropped.
        /// </summary>
        private static IEnumerable<(double internalStation, string[] columns)> EnumerateLineReportRows(ShapeRepresentation line, ControlReportNorm norm, ILinkedTrack measured, ILinkedTrack design, NumberFormatInfo nf)
        {
            // The point number starts at 1 and also advances for skipped steps, so the numbers in
            // the file show gaps where stations were dropped.
            int count = 1;
            for (double i = 0; i < line.Length; i++)
            {
                if (TryExportDataRow(line, norm, measured, design, i, count, nf, out var internalStation, out var columns))
                {
                    yield return (internalStation: internalStation, columns: columns);
                }
                count++;
            }
        }

        /// <summary>
        /// Builds one report row for line station i, with k as its point number. It returns false,
        /// with a NaN station and null columns, when the line point cannot be projected onto either
        /// track.
        /// </summary>
        private static bool TryExportDataRow(ShapeRepresentation line, ControlReportNorm norm, ILinkedTrack measured, ILinkedTrack design, double i, int k, NumberFormatInfo nf, out double internalStation, out string[] columns)
        {
            var evalP = line.LineObject.Line.Line.EvaluateAtStation(i, 0, line.Length);
            if (!measured.Track.TryProject(true, evalP, false, out var measuredInfo))
            {
                internalStation = double.NaN;
                columns = null;
                return false;
            }

            // This flag records whether the measured and design tracks run in the same direction.
            // It keeps its default of true when the design radius cannot be interpolated, because
            // the direction check only runs on that branch.
            bool same = true;
            if (!design.Track.TryProject(true, evalP, false, out var info))
            {
                internalStation = double.NaN;
                columns = null;
                return false;
            }

            internalStation = info.InternalStation;
            var global = info.GlobalStation;
            double radius;
            if (design.Track.Metadata.TryInterpolateHorizontalRadius(info.LocalStation, out radius))
            {
                // A radius of exactly zero is replaced by the fallback radius before it reaches
                // the norm lookup.
                if (radius.Equals(0))
                {
                    radius = FallbackRadius;
                }
                // The directions count as the same when the angle between the forward vectors of
                // the two projections is less than 90 degrees.
                same = Vector3D.DotProduct(measuredInfo.DirectionForward, info.DirectionForward) > 0;
            }
            else
            {
                radius = FallbackRadius;
            }
            bool isDesignRightCurve = design.Track.IsDesignRightCurve(info);
            // The design curve side and the relative direction together pick which measured rail's
            // height is reported.
            bool inside = isDesignRightCurve == same;

            // When the tracks run in opposite directions, the lateral sign is flipped so the
            // offset is expressed relative to the design direction.
            double measuredLateral = same
                ? measuredInfo.MeasureOffset(measuredInfo.TrackCenter).Lateral
                : -measuredInfo.MeasureOffset(measuredInfo.TrackCenter).Lateral;

            double measuredHeight = inside
                ? measuredInfo.MeasureOffset(measuredInfo.RightRailAtInnerEdge).Height
                : measuredInfo.MeasureOffset(measuredInfo.LeftRailAtInnerEdge).Height;
            CoordinateOffset measuredOffset = new CoordinateOffset(measuredLateral, measuredHeight);
            // The measured side is decided by the sign of the lateral offset together with the
            // curve direction. It selects the "I" or "Y" marker and whether the inner-rail or
            // outer-rail offset is taken from the norm.
            bool insideMeasured = measuredLateral > 0 == isDesignRightCurve;
            string insideMeasuredString = insideMeasured ? "I" : "Y";
            double cant = measuredInfo.GetCant();
            CoordinateOffset exceptedOffset = insideMeasured ? norm.GetOffsetInnerRail(radius, cant) : norm.GetOffsetOuterRail(radius, cant);
            UnitDisplayStyle smallStyle = SmallStyle;
            UnitDisplayStyle largeStyle = LargeStyle;
            // The station column uses the large unit with a precision setting of 3 instead of the
            // export style's own setting.
            var preciseLargeStyle = new UnitDisplayStyle(largeStyle.Unit, 3);
            // The order of these columns matches the header written in ExportData. Each
            // out-of-tolerance column is left empty unless the miss is larger than 0.001 in base
            // units.
            columns = new string[]
                    {
                        global.Format(GlobalStationFormat.MetersKilometers, preciseLargeStyle, nf),
                        $"{k}",
                        smallStyle.FormatShort(cant, nf),
                        largeStyle.FormatShort(radius, nf),
                        insideMeasuredString,
                        smallStyle.FormatShort(Math.Abs(measuredOffset.Lateral), nf),
                        smallStyle.FormatShort(exceptedOffset.Lateral, nf),
                        smallStyle.FormatShort(exceptedOffset.Lateral + norm.ToleranceLateralMin, nf),
                        smallStyle.FormatShort(exceptedOffset.Lateral + norm.ToleranceLateralMax, nf),
                        GetInsideToleranceString(measuredOffset, exceptedOffset, true, norm, out var outsideLateralOffset), Math.Abs(outsideLateralOffset) > 0.001 ? smallStyle.FormatShort(outsideLateralOffset, nf) : string.Empty,
                        smallStyle.FormatShort(measuredOffset.Height, nf),
                        smallStyle.FormatShort(exceptedOffset.Height, nf),
                        smallStyle.FormatShort(exceptedOffset.Height + norm.ToleranceHeightMin, nf),
                        smallStyle.FormatShort(exceptedOffset.Height + norm.ToleranceHeightMax, nf),
                        GetInsideToleranceString(measuredOffset, exceptedOffset, false, norm, out var outsideHeightOffset), Math.Abs(outsideHeightOffset) > 0.001 ? smallStyle.FormatShort(outsideHeightOffset, nf) : string.Empty
                    };

            return true;
        }

        /// <summary>
        /// Returns the localized Yes when the measured value lies strictly between the expected
        /// value plus the minimum tolerance and the expected value plus the maximum tolerance.
        /// Otherwise it returns No, with the signed distance to the nearer violated bound in
        /// offset.
        /// </summary>
        private static string GetInsideToleranceString(CoordinateOffset measuredOffset, CoordinateOffset expectedOffset, bool lateral, ControlReportNorm norm, out double offset)
        {
            offset = 0;
            double measuredValue;
            double expectedValueMin;
            double expectedValueMax;
            if (lateral)
            {
                // The lateral check uses the absolute measured offset, which matches the absolute
                // lateral printed in the row. Height is compared signed.
                measuredValue = Math.Abs(measuredOffset.Lateral);
                expectedValueMin = expectedOffset.Lateral + norm.ToleranceLateralMin;
                expectedValueMax = expectedOffset.Lateral + norm.ToleranceLateralMax;
            }
            else
            {
                measuredValue = measuredOffset.Height;
                expectedValueMin = expectedOffset.Height + norm.ToleranceHeightMin;
                expectedValueMax = expectedOffset.Height + norm.ToleranceHeightMax;
            }

            // Both bounds are exclusive. A value exactly on a bound gives No, but the offset stays
            // 0, so the outside column is left empty.
            if (measuredValue > expectedValueMin && measuredValue < expectedValueMax)
            {
                return Localizer.Get("Common/Yes");
            }
            else
            {
                // Example: with an expected offset of 1.700 and tolerances of -0.005 and 0.010,
                // the band is 1.695 to 1.710. A measurement of 1.715 gives No with an offset of
                // 0.005, and 1.690 gives -0.005.
                if (measuredValue < expectedValueMin)
                {
                    offset = measuredValue - expectedValueMin;
                }
                else if (measuredValue > expectedValueMax)
                {
                    offset = measuredValue - expectedValueMax;
                }

                return Localizer.Get("Common/No");
            }
        }

        /// <summary>
        /// Note that the "right" curve will look like a left curve in the inside outside report AND the inside rail is the left rail!
        /// </summary>
        private static bool IsDesignRightCurve(this BSplineTrack design, ITrackInfo pos)
        {
            // Finds the horizontal design element that contains the projected local station. A
            // curved element decides the direction itself. A straight element takes its direction
            // from the next curved element after it, or failing that from the nearest curved
            // element before it.
            var horizontalElements = design.Metadata.HorizontalElements.ToArray();
            int iDesignElementIndex = Array.FindIndex(horizontalElements, e => e.Contains(pos.LocalStation));
            if (iDesignElementIndex < 0)
            {
                throw new InvalidDataException("horizontal design element not found");
            }

            var el = horizontalElements[iDesignElementIndex];
            if (el.Type != HorizontalTrackElementType.Straight)
            {
                return IsDesignRightCurve(el, pos.LocalStation);
            }

            // Because the element at the start index is straight, any match found here lies
            // strictly after it. The check against a greater index therefore only rules out the
            // not-found result of -1.
            int iElementDirection = Array.FindIndex(horizontalElements, iDesignElementIndex, e => e.Type != HorizontalTrackElementType.Straight);
            if (iElementDirection > iDesignElementIndex)
            {
                return IsDesignRightCurve(horizontalElements[iElementDirection], pos.LocalStation);
            }

            // This overload of FindLastIndex searches backwards from the straight element towards
            // the first element.
            iElementDirection = Array.FindLastIndex(horizontalElements, iDesignElementIndex, e => e.Type != HorizontalTrackElementType.Straight);
            if (iElementDirection >= 0)
            {
                return IsDesignRightCurve(horizontalElements[iElementDirection], pos.LocalStation);
            }

            throw new InvalidDataException("only straight segments (inside/outside undefined)");
        }

        /// <summary>
        /// Decides the curve direction from the signs of the element's start and end radii, where a
        /// positive sign means right. When one end is zero, or both ends share a sign, the nonzero
        /// sign decides. When the signs differ, as with a start of +800 and an end of -600, the
        /// sign of the radius interpolated at localStation decides. Both ends zero throws.
        /// </summary>
        private static bool IsDesignRightCurve(HorizontalTrackElement el, double localStation)
        {
            int rSign = Math.Sign(el.RadiusStart);
            int rsSign = Math.Sign(el.RadiusEnd);
            bool right;
            switch (rSign)
            {
                case 1:
                    switch (rsSign)
                    {
                        case 1: right = true; break;
                        case 0: right = true; break;
                        case -1: right = el.InterpolateHorizontalRadius(localStation) > 0; break;
                        default: throw new ArgumentException(el.ToString());
                    }
                    break;
                case 0:
                    switch (rsSign)
                    {
                        case 1: right = true; break;
                        case -1: right = false; break;
                        default: throw new ArgumentException(el.ToString());
                    }
                    break;
                case -1:
                    switch (rsSign)
                    {
                        case 1: right = el.InterpolateHorizontalRadius(localStation) > 0; break;
                        case 0: right = false; break;
                        case -1: right = false; break;
                        default: throw new ArgumentException(el.ToString());
                    }
                    break;
                default: throw new ArgumentException(el.ToString());
            }
            return right;
        }

        /// <summary>
        /// The export starts only after a file has been chosen; cancelling the dialog returns
        /// before anything is written. With a null line, nothing is written and no summary appears.
        /// </summary>
        internal static void ExportAsPlatformReport(ShapeRepresentation line, ControlReportNorm norm, ILinkedTrack measured, ILinkedTrack design)
        {
            string defaultExportFolder = ExportDialog.GetDefaultExportFolder();
            if (!Dialogs.SaveFile("comma separated file|*.csv", defaultExportFolder, out var f, (Window)null))
            {
                return;
            }

            if (line != null)
            {
                (string FieldSeparatorStr, NumberFormatInfo NumberFormatInfo) = AppSettings.Default.GetCsvExportSettings();
                // The CSV writer takes a single character as its separator, so any separator
                // setting of another length stops the export with an exception.
                if (FieldSeparatorStr.Length != 1)
                {
                    throw new InvalidOperationException(FieldSeparatorStr);
                }

                var es = new ExportSummaryViewModel();
                // The using block disposes the writer before the summary dialog opens, so the file
                // is closed while the dialog is still showing.
                using (CsvStreamWriter csvStreamWriter = new CsvStreamWriter(f)
                {
                    FieldSeparator = FieldSeparatorStr[0]
                })
                {
                    ExportData(line, norm, measured, design, csvStreamWriter, es, NumberFormatInfo);
                }

                // The summary opens as a modal dialog owned by the application's main window.
                var esv = new ExportSummaryView()
                {
                    DataContext = es,
                    Owner = Application.Current.MainWindow
                };
                esv.ShowDialog();
            }
        }
    }
}
