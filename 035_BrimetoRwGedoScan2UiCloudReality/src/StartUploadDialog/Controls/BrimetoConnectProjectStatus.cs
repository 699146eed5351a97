/*
 * Load outcomes for the chosen online project: pending, usable, or rejected.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Controls
{
    public enum BrimetoConnectProjectStatus
    {
        Loading,
        Valid,
        AccountNotAllowed,
        FailedToLoad
    }
}
