/*
 * The clearance profile kind a DXF export setting refers to; DxfSetting.ClearanceType stores it
 * as its int value. The members are the names of the profile kinds the export dialog offers.
 */
namespace Brimeto.Rw.GedoScan2.DB.Enums;

public enum ClearanceType
{
    None = 0,
    Norravia,
    Cis,
    Sbb,
    Nouvlr,
    EResult,
    BwResult,
    Calculation
}
