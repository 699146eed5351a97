/*
 * Stores the values for one Clear Route export, together with the ClearRouteTrack rows it owns. It
 * inherits the long SettingID key, Name and Description from Setting.
 * ClearRouteSettingConfiguration maps it to its own table.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Brimeto.Rw.GedoScan2.DB.Models;

/// <summary>
/// Entity representing the settings for Clear Route ASCII export
/// </summary>
public class ClearRouteSetting : Setting
{
    public string SystemKeyID { get; set; }
    public string CustomerID { get; set; }
    public string UniqueSystemID { get; set; }
    public string CaptureMethod { get; set; }
    public string EngineersLineReference { get; set; }
    public string Keywords { get; set; }
    public double Distance { get; set; }
    public DateTime MeasurementDate { get; set; }
    public string FileExtension { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string TrackStructureID { get; set; }
    public string StructureCategory { get; set; }
    public string StructureSubCategory { get; set; }
    /// <summary>
    /// A newly built object starts with "K" unless the caller sets another value.
    /// </summary>
    public string DistanceBase { get; set; } = "K";
    /// <summary>
    /// Starts as an empty list, so tracks can be added before the first save without a null check.
    /// </summary>
    public ICollection<ClearRouteTrack> Tracks { get; set; } = new List<ClearRouteTrack>();
}
