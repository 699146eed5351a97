/*
 * Stores a deactivated region as a set of points plus EntryType and EntryID; the database defaults
 * EntryType to 1.
 */
using Brimeto.Rw.GedoScan2.DB;

namespace Brimeto.Rw.GedoScan2.DB.Models;

public class DeactivatedRegion
{
    public long DeactivatedRegionID { get; set; }
    public int Type { get; set; }
    public int EntryType { get; set; }
    public long EntryID { get; set; }
    public ICollection<DeactivatedRegionsPoint> DeactivatedRegionsPoints { get; set; }
}
