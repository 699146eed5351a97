/*
 * Holds one survey data set: a header that the caller fills in through Metadata, plus offset
 * entries built from coordinate offsets. GetExportLines turns the set into output lines in this
 * order: the header, the preamble line twice, one line per offset, then an optional postamble.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ValraVan.PriviRio.RecordTypes;
using Brimeto.Rw.Core.Track;

namespace ValraVan.PriviRio
{
	public class PriviRioData
	{
		private static readonly ElronorPreamble Preamble = new ElronorPreamble();

		private static readonly ElronorPostamble Postamble = new ElronorPostamble();

		private readonly ElronorHeader _metadata;
		private readonly List<ElronorOffsetEntry> _data;
		
		public PriviRioData(IEnumerable<CoordinateOffset> data)
		{
			_metadata = new ElronorHeader();
			_data = new List<ElronorOffsetEntry>();

			// Each offset's Lateral and Height become the entry's lateral and vertical values; an
			// empty sequence gives a set with no offset lines.
			foreach (var tmp in data)
			{
				var entry = new ElronorOffsetEntry(lateral: tmp.Lateral, vertical: tmp.Height);
				_data.Add(entry);
			}
		}

		public ElronorHeader Metadata { get { return _metadata; } }
		public IList<ElronorOffsetEntry> Data { get { return _data; } }

		/// <summary>
		/// This is an iterator, so validation runs only when the caller starts enumerating; in
		/// Write that happens after the file has been opened.
		/// </summary>
		public IEnumerable<string> GetExportLines(bool addPostamble)
		{
			Metadata.Validate();
			foreach (var entry in Data) entry.Validate();

			yield return Metadata.StringValue;
			yield return Preamble.StringValue;
			yield return Preamble.StringValue;
			foreach (var entry in Data)
				yield return entry.StringValue;
			if (addPostamble)
				yield return Postamble.StringValue;
		}

		public override string ToString()
		{
			return string.Format(NumberFormatInfo.InvariantInfo,
				"LORRALOR export[{0}...] with {1} entries", Metadata.ToString().Substring(0, 40), Data.Count);
		}
	}
}
