/*
 * Stores the fields for one WinLue export setting. All text fields and both dates may be null. The
 * int and double fields always hold a value and start at 0 on a new object, so an unset field
 * cannot be told apart from a real 0.
 */
using Brimeto.Rw.GedoScan2.DB;

namespace Brimeto.Rw.GedoScan2.DB.Models;

public class WinLueSetting : Setting
{
    public string? ClearanceFile { get; set; }
    public string? Track { get; set; }
    public int Database { get; set; }
    public int DirectionSign { get; set; }
    public int Bottleneck { get; set; }
    public string? StartNodeShort { get; set; }
    public string? StartNodeDescription { get; set; }
    public double DistanceToStartNode { get; set; }
    public string? EndNodeShort { get; set; }
    public string? EndNodeDescription { get; set; }
    public string? Area { get; set; }
    public string? Object { get; set; }
    public string? ESTPL { get; set; }
    public string? ProfileNumber { get; set; }
    public string? Editor { get; set; }
    public string? RBPD { get; set; }
    public string? DBRouteName { get; set; }
    public string? TrackNumber { get; set; }
    public string? TrackNumberCargo { get; set; }
    public string? Order { get; set; }
    public DateTime? CaptureDate { get; set; }
    public DateTime? MeasurementDate { get; set; }
}
