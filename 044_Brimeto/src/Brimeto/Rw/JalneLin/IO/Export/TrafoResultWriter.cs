/*
 * Writes transformation results as tab-separated text lines, either one result in full or two
 * results side by side. The single dump prints the stationing first. Then comes each point block
 * (East, North, Elevation and TH), but only when that point exists, and then the scalar results,
 * all fixed to four decimals in invariant culture. The comparison builds a list of
 * ResultComparison rows, one per quantity, and prints them after a dashed separator, optionally
 * only the rows that differ. A null result is reported as a text line instead of throwing, and a
 * null writer makes both methods write nothing.
 */
using System.Globalization;
using System.IO;
using ASTCalc;

namespace Brimeto.Rw.JalneLin.IO.Export
{
    /// <summary>
    /// Holds no state; both methods only write to the caller's writer and neither flushes nor
    /// closes it.
    /// </summary>
    public static class TrafoResultWriter
    {
        /// <summary>
        /// Output order is fixed: the two stations, up to seven point blocks in the order below,
        /// nine scalar values, then the two reference-line settings.
        /// </summary>
        public static void WriteTrafoResult(TrafoResult trafo, StreamWriter writer)
        {
            // With a null writer the else branch runs and its null-conditional call writes
            // nothing.
            if ((trafo != null) && (writer != null))
            {
                // Each line is a label, a tab, then the value, for example Station, a tab and
                // 1234.5000 for a station of 1234.5.
                string fmt = "{0}\t{1}"; 
                string format = "F4";
                // Invariant culture keeps the point as decimal separator on every machine; F4
                // rounds to four places, so 12.3456789 prints as 12.3457.
                NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;

                writer.WriteLine(string.Format(fmt, "Station", trafo.Station.ToString(format, nfi)));
                // These labels are literal strings, and the comparison uses its own, such as
                // StatOnChain for this value, so renaming one leaves the other unchanged.
                writer.WriteLine(string.Format(fmt, "StationOnCHain", trafo.StationOnChainage.ToString(format, nfi)));
                // A missing point skips its four lines entirely, so the line count varies between
                // results and readers cannot rely on line positions.
                if ((trafo.RefLinePoint != null))
                {
                    writer.WriteLine(string.Format(fmt, "RefLinePoint.East", trafo.RefLinePoint.East.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "RefLinePoint.North", trafo.RefLinePoint.North.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "RefLinePoint.Elevation", trafo.RefLinePoint.Elevation.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "RefLinePoint.TH", trafo.RefLinePoint.TH.ToString(format, nfi)));
                }
                if (trafo.RefPointLeft != null)
                {
                    writer.WriteLine(string.Format(fmt, "RefPointLeft.East", trafo.RefPointLeft.East.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "RefPointLeft.North", trafo.RefPointLeft.North.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "RefPointLeft.Elevation", trafo.RefPointLeft.Elevation.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "RefPointLeft.TH", trafo.RefPointLeft.TH.ToString(format, nfi)));
                }
                if (trafo.RefPointRight != null)
                {
                    writer.WriteLine(string.Format(fmt, "RefPointRight.East", trafo.RefPointRight.East.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "RefPointRight.North", trafo.RefPointRight.North.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "RefPointRight.Elevation", trafo.RefPointRight.Elevation.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "RefPointRight.TH", trafo.RefPointRight.TH.ToString(format, nfi)));
                }
                if (trafo.MeasuredPoint != null)
                {
                    writer.WriteLine(string.Format(fmt, "MeasuredPoint.East", trafo.MeasuredPoint.East.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "MeasuredPoint.North", trafo.MeasuredPoint.North.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "MeasuredPoint.Elevation", trafo.MeasuredPoint.Elevation.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "MeasuredPoint.TH", trafo.MeasuredPoint.TH.ToString(format, nfi)));
                }
                if (trafo.LinePoint != null)
                {
                    writer.WriteLine(string.Format(fmt, "LinePoint.East", trafo.LinePoint.East.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "LinePoint.North", trafo.LinePoint.North.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "LinePoint.Elevation", trafo.LinePoint.Elevation.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "LinePoint.TH", trafo.LinePoint.TH.ToString(format, nfi)));
                }
                if (trafo.PointLeft != null)
                {
                    writer.WriteLine(string.Format(fmt, "PointLeft.East", trafo.PointLeft.East.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "PointLeft.North", trafo.PointLeft.North.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "PointLeft.Elevation", trafo.PointLeft.Elevation.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "PointLeft.TH", trafo.PointLeft.TH.ToString(format, nfi)));
                }
                if (trafo.PointRight != null)
                {
                    writer.WriteLine(string.Format(fmt, "PointRight.East", trafo.PointRight.East.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "PointRight.North", trafo.PointRight.North.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "PointRight.Elevation", trafo.PointRight.Elevation.ToString(format, nfi)));
                    writer.WriteLine(string.Format(fmt, "PointRight.TH", trafo.PointRight.TH.ToString(format, nfi)));
                }

                // The scalar values print unconditionally; RefCant, RefLateral and RefGauge, which
                // the comparison includes, are not written here.
                writer.WriteLine(string.Format(fmt, "Cant", trafo.Cant.ToString(format, nfi)));
                writer.WriteLine(string.Format(fmt, "DeltaH", trafo.DeltaH.ToString(format, nfi)));
                writer.WriteLine(string.Format(fmt, "Lateral", trafo.Lateral.ToString(format, nfi)));
                writer.WriteLine(string.Format(fmt, "Gauge", trafo.Gauge.ToString(format, nfi)));
                writer.WriteLine(string.Format(fmt, "CrossDistanceMP", trafo.CrossDistanceMP.ToString(format, nfi)));
                writer.WriteLine(string.Format(fmt, "SlopeCrossDistanceMP", trafo.SlopeCrossDistanceMP.ToString(format, nfi)));
                writer.WriteLine(string.Format(fmt, "SlopeHeightOverCrossRaillineMP", trafo.SlopeHeightOverCrossRaillineMP.ToString(format, nfi)));
                writer.WriteLine(string.Format(fmt, "SlopeLateral", trafo.SlopeLateral.ToString(format, nfi)));
                writer.WriteLine(string.Format(fmt, "RefSlopeLateral", trafo.RefSlopeLateral.ToString(format, nfi)));

                // These two use the parameterless ToString, so they are not fixed to four
                // invariant decimals but printed however their type formats itself.
                writer.WriteLine(string.Format(fmt, "HRef", trafo.HeightRefLine.ToString()));
                writer.WriteLine(string.Format(fmt, "PosRefLine", trafo.PositionRefLine.ToString()));
            }
            else
            {
                // Reached when either argument is null; a null writer makes this a no-op, and a
                // null trafo with a writer produces this single marker line.
                writer?.WriteLine("trafo== null");
            }
        }

        /// <summary>
        /// With diffOnly false every row prints; with true only differing rows remain, the header
        /// included only when the two names differ. name1 and name2 must not be null, because the
        /// header row trims them.
        /// </summary>
        public static void WriteTrafoResultComaparison(string name1, TrafoResult trafo1, string name2, TrafoResult trafo2, StreamWriter writer, bool diffOnly)
        {
            // All three are required; otherwise nothing is compared and only the null markers
            // below are written.
            if ((trafo1 != null) && (trafo2 != null) && (writer != null))
            {
                System.Collections.Generic.List<ResultComparison> compares = new System.Collections.Generic.List<ResultComparison>();

                // Header row: the two names fill the value columns and the delta column stays
                // blank.
                compares.Add(new ResultComparison("TrafoResult", name1, name2));

                // Station itself is not compared here, only the station on chainage.
                compares.Add(new ResultComparison("StatOnChain", trafo1.StationOnChainage, trafo2.StationOnChainage));
                // A point block is compared only when both results have it; if just one side has
                // it, the block is left out entirely, even with diffOnly false.
                if (trafo1.RefLinePoint != null && trafo2.RefLinePoint != null)
                {
                    compares.Add(new ResultComparison("RefLinePoint.East", trafo1.RefLinePoint.East, trafo2.RefLinePoint.East));
                    compares.Add(new ResultComparison("RefLinePoint.North", trafo1.RefLinePoint.North, trafo2.RefLinePoint.North));
                    compares.Add(new ResultComparison("RefLinePoint.Elevation", trafo1.RefLinePoint.Elevation, trafo2.RefLinePoint.Elevation));
                    compares.Add(new ResultComparison("RefLinePoint.TH", trafo1.RefLinePoint.TH, trafo2.RefLinePoint.TH));
                }
                if (trafo1.RefPointLeft != null && trafo2.RefPointLeft != null)
                {
                    compares.Add(new ResultComparison("RefPointLeft.East", trafo1.RefPointLeft.East, trafo2.RefPointLeft.East));
                    compares.Add(new ResultComparison("RefPointLeft.North", trafo1.RefPointLeft.North, trafo2.RefPointLeft.North));
                    compares.Add(new ResultComparison("RefPointLeft.Elevation", trafo1.RefPointLeft.Elevation, trafo2.RefPointLeft.Elevation));
                    compares.Add(new ResultComparison("RefPointLeft.TH", trafo1.RefPointLeft.TH, trafo2.RefPointLeft.TH));

                }
                if (trafo1.RefPointRight != null && trafo2.RefPointRight != null)
                {
                    compares.Add(new ResultComparison("RefPointRight.East", trafo1.RefPointRight.East, trafo2.RefPointRight.East));
                    compares.Add(new ResultComparison("RefPointRight.North", trafo1.RefPointRight.North, trafo2.RefPointRight.North));
                    compares.Add(new ResultComparison("RefPointRight.Elevation", trafo1.RefPointRight.Elevation, trafo2.RefPointRight.Elevation));
                    compares.Add(new ResultComparison("RefPointRight.TH", trafo1.RefPointRight.TH, trafo2.RefPointRight.TH));
                }
                if (trafo1.MeasuredPoint != null && trafo2.MeasuredPoint != null)
                {
                    compares.Add(new ResultComparison("MeasuredPoint.East", trafo1.MeasuredPoint.East, trafo2.MeasuredPoint.East));
                    compares.Add(new ResultComparison("MeasuredPoint.North", trafo1.MeasuredPoint.North, trafo2.MeasuredPoint.North));
                    compares.Add(new ResultComparison("MeasuredPoint.Elevation", trafo1.MeasuredPoint.Elevation, trafo2.MeasuredPoint.Elevation));
                    compares.Add(new ResultComparison("MeasuredPoint.TH", trafo1.MeasuredPoint.TH, trafo2.MeasuredPoint.TH));
                }
                if (trafo1.LinePoint != null && trafo2.LinePoint != null)
                {
                    compares.Add(new ResultComparison("LinePoint.East", trafo1.LinePoint.East, trafo2.LinePoint.East));
                    compares.Add(new ResultComparison("LinePoint.North", trafo1.LinePoint.North, trafo2.LinePoint.North));
                    compares.Add(new ResultComparison("LinePoint.Elevation", trafo1.LinePoint.Elevation, trafo2.LinePoint.Elevation));
                    compares.Add(new ResultComparison("LinePoint.TH", trafo1.LinePoint.TH, trafo2.LinePoint.TH));
                }
                if (trafo1.PointLeft != null && trafo2.PointLeft != null)
                {
                    compares.Add(new ResultComparison("PointLeft.East", trafo1.PointLeft.East, trafo2.PointLeft.East));
                    compares.Add(new ResultComparison("PointLeft.North", trafo1.PointLeft.North, trafo2.PointLeft.North));
                    compares.Add(new ResultComparison("PointLeft.Elevation", trafo1.PointLeft.Elevation, trafo2.PointLeft.Elevation));
                    compares.Add(new ResultComparison("PointLeft.TH", trafo1.PointLeft.TH, trafo2.PointLeft.TH));
                }
                if (trafo1.PointRight != null && trafo2.PointRight != null)
                {
                    compares.Add(new ResultComparison("PointRight.East", trafo1.PointRight.East, trafo2.PointRight.East));
                    compares.Add(new ResultComparison("PointRight.North", trafo1.PointRight.North, trafo2.PointRight.North));
                    compares.Add(new ResultComparison("PointRight.Elevation", trafo1.PointRight.Elevation, trafo2.PointRight.Elevation));
                    compares.Add(new ResultComparison("PointRight.TH", trafo1.PointRight.TH, trafo2.PointRight.TH));
                }
                // Scalar rows are always added, including the Ref values that the single dump
                // omits.
                compares.Add(new ResultComparison("Cant", trafo1.Cant, trafo2.Cant));
                compares.Add(new ResultComparison("RefCant", trafo1.RefCant, trafo2.RefCant));
                compares.Add(new ResultComparison("DeltaH", trafo1.DeltaH, trafo2.DeltaH));
                compares.Add(new ResultComparison("Lateral", trafo1.Lateral, trafo2.Lateral));
                compares.Add(new ResultComparison("RefLateral", trafo1.RefLateral, trafo2.RefLateral));
                compares.Add(new ResultComparison("Gauge", trafo1.Gauge, trafo2.Gauge));
                compares.Add(new ResultComparison("RefGauge", trafo1.RefGauge, trafo2.RefGauge));
                compares.Add(new ResultComparison("CrossDistMP", trafo1.CrossDistanceMP, trafo2.CrossDistanceMP));
                compares.Add(new ResultComparison("SlopeCrossDistanceMP", trafo1.SlopeCrossDistanceMP, trafo2.SlopeCrossDistanceMP));
                compares.Add(new ResultComparison("SlopeHeightOverCrossRaillineMP", trafo1.SlopeHeightOverCrossRaillineMP, trafo2.SlopeHeightOverCrossRaillineMP));
                compares.Add(new ResultComparison("SlopeLateral", trafo1.SlopeLateral, trafo2.SlopeLateral));
                compares.Add(new ResultComparison("RefSlopeLateral", trafo1.RefSlopeLateral, trafo2.RefSlopeLateral));

                // Compared as trimmed text, so any change in their string form counts as a
                // difference and no numeric delta is shown.
                compares.Add(new ResultComparison("HRef", trafo1.HeightRefLine.ToString(), trafo2.HeightRefLine.ToString()));
                compares.Add(new ResultComparison("PositionRefLine", trafo1.PositionRefLine.ToString(), trafo2.PositionRefLine.ToString()));

                // The separator prints even when diffOnly filters out every row, so two identical
                // results leave just this line.
                writer.WriteLine("----------------------------------------------------------------");
                foreach (ResultComparison comp in compares)
                {
                    // Differs tests the unrounded delta against 1e-8, so values can differ yet
                    // print alike: 1.00000002 and 1.0 both show 1.0000 but still count as
                    // differing.
                    if (!diffOnly || comp.Differs)
                    {
                        // Each row is the name, value 1, value 2 and delta in padded,
                        // tab-separated columns, laid out by ResultComparison.ToString.
                        writer.WriteLine(comp.ToString());
                    }
                }
            }
            else
            {
                if (writer != null)
                {
                    // Each null side gets its own line, so both lines appear when both results are
                    // null.
                    if (trafo1 == null)
                    {
                        writer.WriteLine("TrafoResult 1 = null !!!!");
                    }
                    if (trafo2 == null)
                    {
                        writer.WriteLine("TrafoResult 2 = null !!!!");
                    }
                }
            }
        }
     }
}
