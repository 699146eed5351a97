/*
 * One column of a user-defined track CSV export: its header text, column type, unit display style
 * and, for the rail reference columns, the label written for a left (-1), right (1) or unknown (0)
 * rail.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.Track
{
    /// <summary>
    /// One column of a user-defined track CSV export
    /// </summary>
    public interface IGenericCsvColumn
    {
        string Header { get; }

        UnitDisplayStyle UnitDisplayStyle { get; }

        ExportHeaderType ExportHeaderType { get; }

        Dictionary<int, string> TriStateTranslation { get; set; }
    }
}
