/*
 * Writes detected track items as delimited text, with one row per item. Each row holds a point
 * number, the left rail, track centre and right rail coordinates, cant, gauge, both reference
 * sides, the track-to-track distance, chainage and a confidence percentage. The constructor builds
 * the column set and hands it to the generic writer. It then writes a metadata comment line and a
 * commented header line, so callers only add items afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.CsvFiles.Generic;

namespace Brimeto.Rw.IO.CsvFiles.TrackDetection
{
    public class DetectedTrackWriter : GenericCsvStreamWriter<DetectedTrackItem>
    {
        /// <summary>
        /// This is read once, when the type is first initialised, from the UI culture of whichever
        /// thread touches the class first. It appears only in the metadata comment; numbers are
        /// formatted through the supplied number format instead.
        /// </summary>
        private static readonly CultureInfo ExportCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

        /// <summary>
        /// Coordinates, track-to-track distance and chainage use the large display style, while
        /// cant and gauge use the small one. Confidence is scaled to percent and rounded to a whole
        /// number with banker's rounding: 0.876 gives "88" and 0.125 gives "12".
        /// </summary>
        private static ICsvExportColumn<DetectedTrackItem>[] CreateColumns(UnitDisplayStyle large, UnitDisplayStyle small, IFormatProvider p) => new ICsvExportColumn<DetectedTrackItem>[] {
                    new StringExportColumn <DetectedTrackItem>("PointNo", t => t.PointNumber),
                    new DoubleExportColumn <DetectedTrackItem>("EastingL", large, p, t => t.LeftRail.X),
                    new DoubleExportColumn <DetectedTrackItem>("NorthingL", large, p, t => t.LeftRail.Y),
                    new DoubleExportColumn <DetectedTrackItem>("ElevationL", large, p, t => t.LeftRail.Z),
                    new DoubleExportColumn <DetectedTrackItem>("EastingC", large, p, t => t.TrackCenter.X),
                    new DoubleExportColumn <DetectedTrackItem>("NorthingC", large, p, t => t.TrackCenter.Y),
                    new DoubleExportColumn <DetectedTrackItem>("ElevationC", large, p, t => t.TrackCenter.Z),
                    new DoubleExportColumn <DetectedTrackItem>("EastingR", large, p, t => t.RightRail.X),
                    new DoubleExportColumn <DetectedTrackItem>("NorthingR", large, p, t => t.RightRail.Y),
                    new DoubleExportColumn <DetectedTrackItem>("ElevationR", large, p, t => t.RightRail.Z),
                    new DoubleExportColumn <DetectedTrackItem>("SignedCant", small, p, t => t.SignedCant),
                    new DoubleExportColumn <DetectedTrackItem>("Gauge", small, p, t => t.Gauge),
                    new StringExportColumn <DetectedTrackItem>("HeightRefSide", t => t.HeightRefSide.ToString()),
                    new StringExportColumn <DetectedTrackItem>("PositionRefSide", t => t.PositionRefSide.ToString()),
                    new DoubleExportColumn <DetectedTrackItem>("TrackToTrackDistance", large, p, t => t.TrackToTrackDistance),
                    new DoubleExportColumn <DetectedTrackItem>("Chainage", large, p, t => t.StationEstimate),
                    new StringExportColumn <DetectedTrackItem>("Confidence[%]", t => Math.Round(100d * t.Confidence).ToString(p))
        };

        public DetectedTrackWriter(Stream stream, DistanceUnitSystem system, UnitDisplayStyle large, UnitDisplayStyle small, char fieldSeparator, NumberFormatInfo nf)
            : base(stream, CreateColumns(large, small, nf))
        {
            // The separator must be set before the comment is composed, because the comment uses
            // it between its UnitSystem and Culture entries; the unit system appears only there.
            FieldSeparator = fieldSeparator;
            CommentQualifier = "#";

            var comment = $"UnitSystem={system}{FieldSeparator}Culture={ExportCulture.Name}";
            // The comment line comes first and the header second. WriteHeader() writes the header
            // as a comment, so its first cell reads "#PointNo".
            WriteComment(comment);
            WriteHeader();
        }
    }
}
