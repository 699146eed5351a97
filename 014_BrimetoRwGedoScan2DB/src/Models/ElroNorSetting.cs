/*
 * Holds the fields of a Setting subtype; every field may be null except Date, which always carries
 * a value.
 */
using Brimeto.Rw.GedoScan2.DB;

namespace Brimeto.Rw.GedoScan2.DB.Models;

public class ElroNorSetting : Setting
{
    public int? RouteID { get; set; }
    public int? Section { get; set; }
    public int? TrackNumber { get; set; }
    public string? Issuer { get; set; }
    public DateTime Date { get; set; }
    public string? Code { get; set; }
    public string? Comment { get; set; }
}
