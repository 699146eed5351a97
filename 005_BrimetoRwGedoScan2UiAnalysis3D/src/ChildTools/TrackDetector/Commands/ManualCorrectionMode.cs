/*
 * Lists the manual track corrections: a shift in four directions, or inclination or gauge raised
 * or lowered.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands;

public enum ManualCorrectionMode
{
    TranslateLeft,
    TranslateRight,
    TranslateUp,
    TranslateDown,
    InclinationUp,
    InclinationDown,
    GaugeUp,
    GaugeDown,
}
