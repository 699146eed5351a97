/*
 * Tells profile entries from export entries; no member is zero, so a default value matches
 * neither.
 */
namespace Brimeto.Rw.GedoScan2.Core
{
    public enum EntryType
    {
        Profile = 1,
        Export = 2,
    }
}
