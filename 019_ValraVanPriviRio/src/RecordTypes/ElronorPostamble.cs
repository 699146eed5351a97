/*
 * The separator line that ends a data set: two static integer fields holding -99999. They sit in
 * the same columns as the offset fields, so the line lines up with the offset lines.
 */
using System.Collections.Generic;
using ValraVan.PriviRio.Records;
using ValraVan.Core.FixedLengthRecords;

namespace ValraVan.PriviRio.RecordTypes
{
	public class ElronorPostamble : ElronorRecordType
	{
		// Vi har DESVÆRRE nogle invariante data i head i filerne (-99999) IGEN!
		private static readonly ElronorRecord<int> InvariantSpacer1 = new ElronorRecord<int>("postamble1", 1, 6) { Value = -99999 };
		private static readonly ElronorRecord<int> InvariantSpacer2 = new ElronorRecord<int>("postamble2", 8, 13) { Value = -99999 };
		
		protected override IEnumerable<Record> EnumerateRecords()
		{
			yield return InvariantSpacer1;
			yield return InvariantSpacer2;
		}
	}
}
