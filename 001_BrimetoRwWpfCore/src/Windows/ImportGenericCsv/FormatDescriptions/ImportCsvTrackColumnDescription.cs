/*
 * A serializable, value-comparable record of one column's index, usage and unit. It uses
 * data-contract attributes so a column layout can be stored and compared.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.FormatDescriptions;

[DataContract(Namespace = "urn:Brimeto.Rw.Wpf.Core")]
public class ImportCsvTrackColumnDescription : IEquatable<ImportCsvTrackColumnDescription>
{
    [Obsolete("For deserialization only")]
    public ImportCsvTrackColumnDescription()
    {
    }

    public ImportCsvTrackColumnDescription(int index, ImportColumnUsage usage, Unit unit)
    {
        Index = index;
        Usage = usage;
        Unit = unit;
    }

    [DataMember(Order = 1)]
    public int Index { get; private set; }

    [DataMember(Order = 2)]
    public ImportColumnUsage Usage { get; private set; }

    [DataMember(Order = 3)]
    public Unit Unit { get; private set; }

    public bool Equals(ImportCsvTrackColumnDescription other)
    {
        return
            other is not null &&
            other.Index == Index &&
            other.Usage == Usage &&
            other.Unit == Unit;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as ImportCsvTrackColumnDescription);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Combines the same three fields that Equals compares. Unchecked lets the multiply by
            // 397 wrap on overflow instead of throwing.
            var hashCode = Index;
            hashCode = (hashCode * 397) ^ (int)Usage;
            hashCode = (hashCode * 397) ^ (int)Unit;
            return hashCode;
        }
    }

    public override string ToString()
    {
        // For example, this gives "column-2: Gauge [Meter]".
        return string.Format(CultureInfo.InvariantCulture, "column-{0}: {1} [{2}]", Index, Usage, Unit);
    }
}
