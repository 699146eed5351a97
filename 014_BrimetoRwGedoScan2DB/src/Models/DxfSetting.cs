/*
 * Stores the options of one DXF profile export: the template and clearance files, heading labels,
 * which kinds of dimensioning to apply and their spacing, and the grid layout used for batch
 * export.
 */
using Brimeto.Rw.GedoScan2.DB;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brimeto.Rw.GedoScan2.DB.Models;

/// <summary>
/// Entity representing the settings used by the DXF profile export utility
/// </summary>
public class DxfSetting : Setting
{
    public string TemplateFile { get; set; }
    public string ClearanceFile { get; set; }
    public string DynamicClearanceFile { get; set; }
    public int ClearanceType { get; set; }
    public string Customer { get; set; }
    public string Project { get; set; }
    public int CoordinateSystem { get; set; }
    public DateTime? MeasurementDate { get; set; }
    /// <summary>
    /// Both text size and arrow size start at 100 on new objects; these defaults are set in code,
    /// not in the database.
    /// </summary>
    public int DimensioningTextSize { get; set; } = 100;
    public int DimensioningArrowSize { get; set; } = 100;
    public bool ExportScanPoints { get; set; }
    public double VerticalDistance { get; set; }
    public double HorizontalDistance { get; set; }
    public double PerpendicularDistance { get; set; }
    public double ReferenceLevel { get; set; }
    public double AngularDistance { get; set; }
    public bool ApplyHorizontalDimensioning { get; set; }
    public bool ApplyVerticalDimensioning { get; set; }
    public bool ApplyPerpendicularDimensioning { get; set; }
    public bool ApplyRadialDimensioning { get; set; }
    public bool ApplyNextPointDimensioning { get; set; }
    /// <summary>
    /// An object built in code starts these three at 0. Rows inserted with that value get the
    /// database defaults from DxfSettingConfiguration instead.
    /// </summary>
    public int BatchExportHorizontalOffset { get; set; }
    public int BatchExportVerticalOffset { get; set; }
    public int BatchExportMaxColumns { get; set; }
}
