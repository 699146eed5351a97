/*
 * Selects one of the Analysis 3D colours of ColorSettings (the colour picker command's parameter);
 * None selects nothing.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.Settings;

public enum Analysis3DColor
{
    None,
    Background,
    PrimaryTrack,
    SecondaryTrack,
    Clearance,
    DynamicClearance,
    OverheadLine,
    Contour,
    TrainCollision
}
