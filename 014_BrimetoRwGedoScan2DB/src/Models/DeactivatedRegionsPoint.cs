/*
 * Stores one point of a DeactivatedRegion. DbCoordinate is a required complex property, so its
 * values sit in this row's own columns.
 */
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brimeto.Rw.GedoScan2.DB.Models;

public class DeactivatedRegionsPoint
{
    public long DeactivatedRegionsPointID { get; set; }
    public DBCoordinate2D DbCoordinate { get; set; }

    [ForeignKey("DeactivatedRegionID")]
    public long DeactivatedRegionID { get; set; }
    public DeactivatedRegion DeactivatedRegion { get; set; }
}
