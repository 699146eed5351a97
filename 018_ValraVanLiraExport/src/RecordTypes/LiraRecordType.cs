/*
 * Base for the export records: each record type puts its type number in columns 1 to 2 and its
 * version in columns 3 to 4, followed by the fields its subclass lists.
 */
using ValraVan.Core.FixedLengthRecords;
using ValraVan.LiraExport.Records;

namespace ValraVan.LiraExport.RecordTypes
{
    public abstract class LiraRecordType : RecordType<Record>
    {
        protected LiraRecordType(int recordType, int version)
        {
            Type = new LiraRecord<int>("SA_TYP", 1, 2) { Value = recordType };
            Version = new LiraRecord<int>("SA_VER", 3, 4, false, true, '0') { Value = version };
        }

        protected override bool AddSpaceBetweenRecords => false;

        protected LiraRecord<int> Type { get; private set; }
        protected LiraRecord<int> Version { get; private set; }
    }
}
