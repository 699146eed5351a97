/*
 * Places one section file in a ProfileGroup and links it to its SectionMetaData. Each side holds
 * the other's long key: SectionMetaDataID here and ProfileEntryID there.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Brimeto.Rw.GedoScan2.DB.Models;

/// <summary>
/// Entity representing a profile that can be exported to DXF, it holds a link to the section file
/// as well as a foreign key link to a profile group it belongs to
/// </summary>
public class ProfileEntry
{
    public long ProfileEntryID { get; set; }
    public string SectionFile { get; set; }

    [ForeignKey("ProfileGroupID")]
    public long ProfileGroupID { get; set; }
    public ProfileGroup ProfileGroup { get; set; }

    [ForeignKey("SectionMetaDataID")]
    public long SectionMetaDataID { get; set; }
    public SectionMetaData SectionMetaData { get; set; }
}
