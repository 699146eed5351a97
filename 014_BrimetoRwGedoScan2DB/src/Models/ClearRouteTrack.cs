/*
 * Stores one track row of a Clear Route export. Each row belongs to exactly one ClearRouteSetting
 * through ClearRouteSettingID. Both rail positions are required complex values whose members are
 * stored in this row.
 */
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brimeto.Rw.GedoScan2.DB.Models;

/// <summary>
/// Entity representing a track for Clear Route ASCII export
/// </summary>
public class ClearRouteTrack
{
    public int ClearRouteTrackID { get; set; }
    public int OrderNumber { get; set; }
    public int TrackID { get; set; }
    public int Tolerance { get; set; }
    public int LineSpeed { get; set; }
    public int CurveRadius { get; set; }
    public bool IgnoreTrack { get; set; }
    public int? RadiusMinusTen { get; set; }
    public int? RadiusPlusTen { get; set; }
    public int? CantMinusTen { get; set; }
    public int? CantPlusTen { get; set; }
    public int? VerticalRadius { get; set; }
    /// <summary>
    /// ClearRouteTrackConfiguration maps this as a required complex property, so it must not be
    /// null when the track is saved.
    /// </summary>
    public DBCoordinate2D LeftRail { get; set; }
    public DBCoordinate2D RightRail { get; set; }

    /// <summary>
    /// The key is a long so that it matches the long SettingID that the parent inherits from
    /// Setting.
    /// </summary>
    [ForeignKey("ClearRouteSettingID")]
    public long ClearRouteSettingID { get; set; }
    public ClearRouteSetting ClearRouteSetting { get; set; }
}
