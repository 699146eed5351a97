/*
 * Describes one export column: a required header, its ExportHeaderType and unit display style, all
 * fixed at construction. The only settable part is an optional map from side indicators -1, 1 and
 * 0 to label text, which the export dialog fills in for the height and position reference columns.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv
{
    public class GenericCsvExportColumn : IGenericCsvColumn
    {
        public string Header { get; }
        public UnitDisplayStyle UnitDisplayStyle { get; }

        public ExportHeaderType ExportHeaderType { get; }
        public Dictionary<int, string> TriStateTranslation { get;set; } = null;


        public GenericCsvExportColumn(string header, ExportHeaderType funcType, UnitDisplayStyle unitDisplayStyle, Dictionary<int, string> triStateTranslation = null)
        {
            if (string.IsNullOrEmpty(header))
            {
                // A null or empty header is rejected before any property is set.
                throw new ArgumentException(nameof(header));
            }
            Header = header;
            ExportHeaderType = funcType;
            UnitDisplayStyle = unitDisplayStyle;
            this.TriStateTranslation = triStateTranslation;
        }
    }
}
