/*
 * Exports collision test results as delimited text, one row per result item, with the columns
 * defined once by CreateColumns and handed to the generic stream writer base. Each position is
 * written twice: once as an integer-format global station and once in the caller's chosen format.
 * The numeric code of that format gets its own column. Callers construct the writer and call
 * WriteHeaders once, before any rows are written.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Core.CollisionTesting;
using Brimeto.Rw.IO.CsvFiles.Generic;

namespace Brimeto.Rw.GedoScan2.IO.CollisionTesting
{
	public sealed class CollisionTestResultsCsvWriter : GenericCsvStreamWriter<CollisionTestResultItem>
	{
		[SuppressMessage("ReSharper", "StringLiteralTypo", Justification = "Title in defined in client code")]
		private static ICsvExportColumn<CollisionTestResultItem>[] CreateColumns(
			ChainageLine chainage, UnitDisplayStyle large, NumberFormatInfo nf, GlobalStationFormat globalStationFormat)
		{
			// Column order here is the order in the file. Each Formatted column uses the same
			// selector as its integer twin, so both always describe the same position.
			return new ICsvExportColumn<CollisionTestResultItem>[]
			{
				new GlobalStationExportColumn<CollisionTestResultItem>("PeakChainage", large, nf, GlobalStationFormat.Integer, s => s.PeakGlobalStation),
				new StringExportColumn<CollisionTestResultItem>("ChainageFormat", (_ => ((int)globalStationFormat).ToString())),
				new GlobalStationExportColumn<CollisionTestResultItem>("FormattedPeakChainage", large, nf, globalStationFormat, s => s.PeakGlobalStation),
				new GlobalStationExportColumn<CollisionTestResultItem>("StartChainage", large, nf, GlobalStationFormat.Integer, s => s.RasterStartGlobalStation),
				new GlobalStationExportColumn<CollisionTestResultItem>("FormattedStartChainage", large, nf, globalStationFormat, s => s.RasterStartGlobalStation),
				new GlobalStationExportColumn<CollisionTestResultItem>("MidChainage", large, nf, GlobalStationFormat.Integer, s => SelectMidChainage(s, chainage)),
				new GlobalStationExportColumn<CollisionTestResultItem>("FormattedMidChainage", large, nf, globalStationFormat, s => SelectMidChainage(s, chainage)),
				new GlobalStationExportColumn<CollisionTestResultItem>("EndChainage", large, nf, GlobalStationFormat.Integer, s => s.RasterEndGlobalStation),
				new GlobalStationExportColumn<CollisionTestResultItem>("FormattedEndChainage", large, nf, globalStationFormat, s => s.RasterEndGlobalStation),
				new DoubleExportColumn<CollisionTestResultItem>("CollisionChainageLength", large, nf, SelectStationLength),
				new DoubleExportColumn<CollisionTestResultItem>("CollisionDepth", large, nf, s => s.CollisionDepth),
				new StringExportColumn<CollisionTestResultItem>("PointCountEstimate", s => s.NumberCollisions.ToString(nf))
			};
		}

		private static Station SelectMidChainage(CollisionTestResultItem item, ChainageLine chainage)
		{
			// The midpoint is averaged in internal stations and only then converted to a global
			// station. For example, internal 100.0 and 140.0 give 120.0 before conversion.
			var mid = 0.5 * item.RasterStartInternalStation + 0.5 * item.RasterEndInternalStation;
			return chainage.ConvertInternalToGlobalStation(mid);
		}

		private static double SelectStationLength(CollisionTestResultItem item)
		{
			// The length comes from internal stations rather than the exported global ones. For
			// example, 100.0 to 140.0 gives 40.0.
			return item.RasterEndInternalStation - item.RasterStartInternalStation;
		}

		public CollisionTestResultsCsvWriter(
			string filename, ChainageLine chainageLine, UnitDisplayStyle large, char fieldSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat)
			: base(filename, CreateColumns(chainageLine, large, nf, globalStationFormat))
		{
			FieldSeparator = fieldSeparator;
			// The '#' qualifier marks the lines written by WriteComment, so readers can tell them
			// from data rows.
			CommentQualifier = "#";
			_nf = nf;
		}

		public void WriteHeaders(DistanceUnitSystem system, IEnumerable<string> extraComments)
		{
			// FieldSeparator joins the two settings. With ';' and a comma decimal separator, the
			// line reads UnitSystem=<system>;DecimalSeparator=,.
			var metaComment =
				"UnitSystem=" + system +
				FieldSeparator + "DecimalSeparator=" + _nf.NumberDecimalSeparator;
			WriteComment(metaComment);
			foreach (var comment in extraComments)
			{
				WriteComment(comment);
			}
			// The column titles come last, so the comment block always precedes them. An empty
			// extraComments leaves just the metadata line and the titles.
			WriteHeader();
		}

		private readonly NumberFormatInfo _nf;
	}
}
