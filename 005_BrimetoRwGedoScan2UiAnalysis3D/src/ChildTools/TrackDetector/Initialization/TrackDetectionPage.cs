/*
 * Numbers the pages of the track-detection workflow, from the start page to the reset page.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

public enum TrackDetectionPage
{
    StartPage = 0,
    FromPrimary = 1,
    Free = 2,
    ExtendExisting = 3,
    ResetPage = 4,
}
