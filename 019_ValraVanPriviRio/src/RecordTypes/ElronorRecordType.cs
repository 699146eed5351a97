/*
 * Common base for the line types here. It turns on AddSpaceBetweenRecords, matching the one-column
 * gaps between field ranges such as 1–3 and 5–7.
 */
using ValraVan.Core.FixedLengthRecords;

namespace ValraVan.PriviRio.RecordTypes
{
	public abstract class ElronorRecordType : RecordType<Record>
	{
		protected override bool AddSpaceBetweenRecords { get { return true; } }
	}
}
