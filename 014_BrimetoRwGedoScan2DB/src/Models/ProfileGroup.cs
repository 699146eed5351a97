/*
 * Names a group of ProfileEntry rows and flags it with IsStandard; ProfileEntries stays null until
 * it is loaded or assigned.
 */
namespace Brimeto.Rw.GedoScan2.DB.Models;

/// <summary>
/// Entity representing a collection of profile entry rows with a name
/// </summary>
public class ProfileGroup
{
    public long ProfileGroupID { get; set; }
    public string Name { get; set; }
    public bool IsStandard { get; set; }
    public ICollection<ProfileEntry> ProfileEntries { get; set; }
}
