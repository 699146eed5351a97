/*
 * Selects one of the Profile 2D colours of ColorSettings (the colour picker command's parameter);
 * None selects nothing.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.Settings;

public enum Profile2DColor
{
    None,
    PolyLine,
    Clearance,
    DimensioningText,
    Dimensioning,
    BackgroundColor,
    ActivatedPoints,
    DeactivatedPoints
}
