/*
 * Parses cross-profile definition rows from a CSV stream or file into CustomProfileParameters,
 * choosing the row layout by its column count: two, six or twelve columns. The field separator and
 * decimal format are guessed on construction, and lines starting with '#' are comments. The
 * large-unit display style supplies the unit for station parsing and the conversion factor that
 * every parsed length is divided by. A row that fails to parse is logged with its fields,
 * separators and encoding details, and the exception is rethrown.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.CsvFiles;

namespace Brimeto.Rw.GedoScan2.IO.Profiles {

    /// <summary> Stream reader for csv files with custom profile format </summary>
    /// <remarks> Supports a simple format (2 tokens) and collision tests export formats (6 or 12 tokens) </remarks>
    public class CustomProfileCsvStreamReader : CsvStreamReader<CustomProfileParameters> {
        private static readonly ILog Logger = LogManager.GetLogger("CustomProfileCsvStreamReader");
        /// <summary>
        /// Its unit's ConversionFactor divides every parsed length, and the unit itself is passed
        /// to Station.TryParse in the twelve-column layout.
        /// </summary>
        private readonly UnitDisplayStyle _largeStyle;

        public CustomProfileCsvStreamReader(Stream stream, UnitDisplayStyle largeStyle) : base(stream) {
            _largeStyle = largeStyle;
            // The guess runs before the log line, so the logged separators are the ones parsing
            // will use.
            GuessFieldSeparatorAndNumberFormat();
            CommentQualifier = "#";
            Logger.InfoFormat("Comments({0}) ColumnSeparator({1}) DecimalSeparator({2}) unit({3})", CommentQualifier,
                FieldSeparator, NumberFormatInfo.NumberDecimalSeparator, largeStyle.Unit);
        }

        public CustomProfileCsvStreamReader(String filename, UnitDisplayStyle largeStyle) : base(filename) {
            _largeStyle = largeStyle;
            GuessFieldSeparatorAndNumberFormat();
            CommentQualifier = "#";
            Logger.InfoFormat("Comments({0}) ColumnSeparator({1}) DecimalSeparator({2}) unit({3})", CommentQualifier,
                FieldSeparator, NumberFormatInfo.NumberDecimalSeparator, largeStyle.Unit);
        }

        /// <summary>
        /// Any other column count, e.g. 3 fields, throws InvalidDataException, which the catch
        /// below also logs; throw; rethrows the same exception with its stack trace unchanged.
        /// </summary>
        protected override CustomProfileParameters ParseFields(IList<string> fields) {
            try {
                int nFields = fields.Count;
                switch (nFields) {
                    case 2: return ParseSimple(fields);
                    case 6: return ParseCollisionTestExport(fields);
                    case 12: return ParseCollisionTestExportExtended(fields);
                }
                throw new InvalidDataException(String.Format(NumberFormatInfo.InvariantInfo,
                    "unknown format with {0} columns '{1}'", nFields, String.Join(FieldSeparator.ToString(), fields)));
            } catch (Exception ex) {
                String message = String.Format("Failed to parse {0} fields [{1}] colsep='{2}' decsep={3} enc={4} pre={5}",
                    fields.Count, String.Join("|", fields), FieldSeparator, NumberFormatInfo.NumberDecimalSeparator,
                    CurrentEncoding, CurrentEncoding.GetPreamble().Length);
                Logger.Error(message, ex);
                throw;
            }
        }

        /// <summary>
        /// Both values use the guessed number format and are passed on as a global station and a
        /// thickness, each divided by the unit factor.
        /// </summary>
        private CustomProfileParameters ParseSimple(IList<string> fields) {
            // 2 tokens: global station in [distance unit], thickness in [mm]
            double globalStation = Double.Parse(fields[0], NumberFormatInfo);
            double thickness = Double.Parse(fields[1], NumberFormatInfo);
            return CreateUnitlessParameters(assumeGlobalStation: true, globalStation, thickness);
        }

        private CustomProfileParameters ParseCollisionTestExport(IList<string> fields) {
            // 6 tokens pk_von [m], bild_von_mm, dl_von_mm, pk_bis [m], bild_bis_mm, dl_bis_mm
            double dmmVon = Double.Parse(fields[0], NumberFormatInfo);
            double dmmBis = Double.Parse(fields[3], NumberFormatInfo);
            double dmm = (dmmBis + dmmVon) / 2;
            double sta = dmmBis - dmmVon;
            return CreateUnitlessParameters(assumeGlobalStation: false, dmm, sta);
        }

        /// <summary>
        /// Column 1 holds an integer GlobalStationFormat code, parsed with the current culture, and
        /// column 6 the start station in that format; a station that does not parse throws
        /// InvalidDataException with no message. Column 9 is divided by the unit factor and becomes
        /// the thickness.
        /// </summary>
        private CustomProfileParameters ParseCollisionTestExportExtended(IList<string> fields) {
            // 12 tokens: Profilart, globales StationsLayout, ProjektMetaZeile, StationsMetaZeile, ProfilKennung, profil_von_station, ...
            var stationFormat = (GlobalStationFormat)int.Parse(fields[1]);
            var unit = _largeStyle.Unit;
            if (!Station.TryParse(fields[6], stationFormat, unit, out var von)) {
                throw new InvalidDataException();
            }
            double bild_von_mm = Double.Parse(fields[9], NumberFormatInfo);
            double c = unit.ConversionFactor();
            bild_von_mm /= c;
            return new CustomProfileParameters(von, bild_von_mm);
        }

        /// <summary>
        /// Divides both values by the unit factor; e.g. with a factor of 1000, a row 1250 and 300
        /// becomes 1.25 and 0.3. The flag picks the global-station or the internal-chainage
        /// constructor, and either one throws ArgumentOutOfRangeException for a thickness outside
        /// 0.001 to 1000.
        /// </summary>
        private CustomProfileParameters CreateUnitlessParameters(Boolean assumeGlobalStation, Double chainage, Double thickness) {
            double c = _largeStyle.Unit.ConversionFactor();
            chainage /= c;
            thickness /= c;
            if (assumeGlobalStation) { // [m], [mm]
                return new CustomProfileParameters(globalStation: new Station(chainage), thickness);
            } else { // internal chainage [m], [mm]
                return new CustomProfileParameters(chainage, thickness);
            }
        }
    }
}
