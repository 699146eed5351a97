/*
 * The separator line written twice before a data set's offsets: two static integer fields of 0 in
 * columns 1–6 and 8–13, shared by every instance.
 */
using System.Collections.Generic;

using ValraVan.PriviRio.Records;
using ValraVan.Core.FixedLengthRecords;

namespace ValraVan.PriviRio.RecordTypes
{
	public class ElronorPreamble : ElronorRecordType
	{
		// Vi har DESVÆRRE nogle invariante data i head i filerne (0, 0) IGEN!
		private static readonly ElronorRecord<int> InvariantSpacer1 = new ElronorRecord<int>("preamble1", 1, 6) { Value = 0 };
		private static readonly ElronorRecord<int> InvariantSpacer2 = new ElronorRecord<int>("preamble2", 8, 13) { Value = 0 };
		
		protected override IEnumerable<Record> EnumerateRecords()
		{
			yield return InvariantSpacer1;
			yield return InvariantSpacer2;
		}
	}
}
