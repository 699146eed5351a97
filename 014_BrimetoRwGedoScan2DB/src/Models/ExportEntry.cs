/*
 * Places one ProfileEntry into one ExportGroup and owns that entry's polyline and dimensioning
 * annotations. Both annotation links are one-to-many, as set up in ExportEntryConfiguration.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Brimeto.Rw.GedoScan2.DB.Models;

/// <summary>
/// Entity representing an outline which can be grouped in export groups
/// </summary>
public class ExportEntry
{
    public long ExportEntryID { get; set; }
    public long SettingsID { get; set; }

    [ForeignKey("ProfileEntryID")]
    public long ProfileEntryID { get; set; }
    public ProfileEntry ProfileEntry { get; set; }

    [ForeignKey("ExportGroupID")]
    public long ExportGroupID { get; set; }
    public ExportGroup ExportGroup { get; set; }
    /// <summary>
    /// Neither annotation collection has an initializer, so both are null until they are loaded or
    /// assigned.
    /// </summary>
    public ICollection<PolyLineAnnotation> PolyLineAnnotations { get; set; }
    public ICollection<DimensioningAnnotation> DimensioningAnnotations { get; set; }
}
