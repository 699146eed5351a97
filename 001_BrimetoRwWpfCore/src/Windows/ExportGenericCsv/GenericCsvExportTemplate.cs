/*
 * Holds one CSV template: its name and file name, its ordered column list, and the export choices
 * saved with it. These choices are the axis reference, the rail height and position references,
 * whether headers are exported, and the left, right and unknown label texts for the two reference
 * columns.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv;
using Brimeto.Rw.Wpf.Core.Windows.TrackCoordinateExportOptions;

namespace Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv
{
    public class GenericCsvExportTemplate
    {

        /// <summary>
        /// Starts as an empty list, so a template with no columns gives an empty header preview.
        /// </summary>
        public List<IGenericCsvColumn> Columns { get; set; } = new List<IGenericCsvColumn>();

        public string TemplateName { get; set; }

        public string FileName { get; set; }

        public TrackCoordinateExportAxisReference AxisReference { get; set; }

        public TrackCoordinateRailReference RailHeightReference { get; set; }
        public TrackCoordinateRailReference RailPositionReference { get; set; }
        public bool ExportHeaders { get; set; }
        /// <summary>
        /// The export dialog places these three labels under side indicators -1, 1 and 0 in the
        /// height reference column's map.
        /// </summary>
        public string HeightReferenceRailLeft { get; set; }
        public string HeightReferenceRailRight { get; set; }
        public string HeightReferenceRailUnknown { get; set; }
        public string PositionReferenceRailLeft { get; set; }
        public string PositionReferenceRailRight { get; set; }
        public string PositionReferenceRailUnknown { get; set; }
    }

}
