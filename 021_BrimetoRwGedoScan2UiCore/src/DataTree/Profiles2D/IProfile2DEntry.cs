/*
 * Adds to the plot model what an entry in a 2D profile group needs: a header, a settable profile
 * entry id and optional section metadata of a related profile.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.Utilities;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;

/// <summary>
/// Common data and behavior for elements in profile group.
/// </summary>
public interface IProfile2DEntry : IOxyPlotModel
{
    string Header { get; }

    long ProfileEntryID { get; set; }

    /// <summary>    
    /// Contains the meta data an analogue 2D-profile which might be in same group and needs to be considered for time- and geodetic positions.
    /// </summary>
    SectionMetaDataObject? SectionMetaData { get; }
}
