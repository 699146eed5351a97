/*
 * Exports train collision results in the same layout as the single-track writer: '#' comment lines
 * with the unit system and decimal separator, a title row, then one row per item. Each row pairs a
 * position and curve radius on the primary track with the matching position and radius on the
 * compared track. It then gives the collision depth and the 3D and horizontal track-to-track
 * distances.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Core.TrainCollisionTest;
using Brimeto.Rw.IO.CsvFiles.Generic;

namespace Brimeto.Rw.GedoScan2.IO.CollisionTesting
{
	public sealed class TrainCollisionTestResultsCsvWriter : GenericCsvStreamWriter<TrainCollisionTestResultItem>
	{
		[SuppressMessage("ReSharper", "StringLiteralTypo", Justification = "Title in defined in client code")]
		private static ICsvExportColumn<TrainCollisionTestResultItem>[] CreateColumns(UnitDisplayStyle large, NumberFormatInfo nf, GlobalStationFormat globalStationFormat)
		{
			// Column order is file order. ChainageFormat holds the numeric code of the chosen
			// format, so a reader can interpret the formatted columns.
			return new ICsvExportColumn<TrainCollisionTestResultItem>[]
			{
				new GlobalStationExportColumn<TrainCollisionTestResultItem>("PrimaryTrackChainage", large, nf, GlobalStationFormat.Integer, s => s.PrimaryStation),
				new StringExportColumn<TrainCollisionTestResultItem>("ChainageFormat", (_ => ((int)globalStationFormat).ToString())),
				new GlobalStationExportColumn<TrainCollisionTestResultItem>("PrimaryTrackFormattedChainage", large, nf, globalStationFormat, s => s.PrimaryStation),
				new DoubleExportColumn<TrainCollisionTestResultItem>("PrimaryRadius", large, nf, s => s.PrimaryRadius),
				new GlobalStationExportColumn<TrainCollisionTestResultItem>("ComparedTrackChainage", large, nf, GlobalStationFormat.Integer,  s => s.ComparedStation),
				new GlobalStationExportColumn<TrainCollisionTestResultItem>("ComparedTrackFormattedChainage", large, nf, globalStationFormat, s => s.ComparedStation),
				new DoubleExportColumn<TrainCollisionTestResultItem>("ComparedRadius", large, nf, s => s.ComparedRadius),
				new DoubleExportColumn<TrainCollisionTestResultItem>("CollisionDepth", large, nf, s => s.CollisionDepth),
				new DoubleExportColumn<TrainCollisionTestResultItem>("TrackToTrackDistance", large, nf, s => s.TrackDistance3D),
				new DoubleExportColumn<TrainCollisionTestResultItem>("TrackToTrackDistanceHorizontal", large, nf, s => s.TrackDistanceHorizontal),
			};
		}

		public TrainCollisionTestResultsCsvWriter(
			string filename, UnitDisplayStyle large, char fieldSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat)
			: base(filename, CreateColumns(large, nf, globalStationFormat))
		{
			FieldSeparator = fieldSeparator;
			CommentQualifier = "#";
			_nf = nf;
		}

		/// <summary>
		/// Call this once, before any rows, because the comment lines and the title row must
		/// precede the data. An empty extraComments yields only the metadata line and the titles.
		/// </summary>
		public void WriteHeaders(DistanceUnitSystem system, IEnumerable<string> extraComments)
		{
			var metaComment =
				"UnitSystem=" + system +
				FieldSeparator + "DecimalSeparator=" + _nf.NumberDecimalSeparator;
			WriteComment(metaComment);
			foreach (var comment in extraComments)
			{
				WriteComment(comment);
			}
			WriteHeader();
		}

		private readonly NumberFormatInfo _nf;
	}
}
