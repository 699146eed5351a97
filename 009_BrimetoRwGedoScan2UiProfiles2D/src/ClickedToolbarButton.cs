/*
 * Lists the toolbar modes of the 2D profile tool; None means no mode is active, and only then may
 * mode-starting commands run.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D
{
    public enum ClickedToolbarButton
    {
        None,
        NotClicked = None,
        DeactivatePoints,
        DeactivatePointsInverse,
        AddPolyLine,
        AddFreeDimensioning,
        AddTrackRelatedDimensioning,
        AddNearestPointDimensioning,
        RemoveDimensioning,
        RemovePolyLinePoints
    }
}
