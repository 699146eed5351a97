/*
 * Adds to the plot model what a 2D export entry needs: a header, a settable export id, its export
 * type and optional section metadata of a related 2D profile.
 */
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Utilities;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;

/// <summary>
/// Common data and behavior for 2D exports to be displayed with OxyPlot.
/// </summary>
public interface IExport2DEntry : IOxyPlotModel
{
    string Header { get; }

    long ExportEntryID { get; set; }

    ExportType ExportType { get; }

    /// <summary>    
    /// Contains the meta data an analogue 2D-profile which might be in same group and needs to be considered for time- and geodetic positions.
    /// </summary>
    SectionMetaDataObject? SectionMetaData { get; }
}
