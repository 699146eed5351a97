/*
 * Names a group of ExportEntry rows and holds a Type and SettingsID; ExportEntries stays null
 * until it is loaded or assigned.
 */
namespace Brimeto.Rw.GedoScan2.DB.Models;

/// <summary>
/// Entity representing a collection of export entry rows with a name
/// </summary>
public class ExportGroup
{
    public long ExportGroupID { get; set; }
    public string Name { get; set; }
    public int Type { get; set; }
    public long SettingsID { get; set; }
    public ICollection<ExportEntry> ExportEntries { get; set; }
}
