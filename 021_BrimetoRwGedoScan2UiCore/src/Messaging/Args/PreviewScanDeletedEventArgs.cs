/*
 * Carries the scan that is about to be deleted, plus a Cancel flag that starts false.
 * MessageBus.RaisePreviewScanDeleted hands one instance to all handlers, so setting Cancel vetoes
 * the deletion. ToString appends CANCELLED when the flag is set.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

/// <summary>
/// Passed before a scan is about to be deleted, so that subscribers can dispose their resources,
/// close any file handles etc. before the project layout is being deleted or otherwise modified. 
/// </summary>
public class PreviewScanDeletedEventArgs : EventArgs
{
    public PreviewScanDeletedEventArgs(IScan scan)
    {
        Scan = scan;
        Cancel = false;
    }

    public IScan Scan { get; private set; }

    // Lets clients cancel the preview event.
    public bool Cancel { get; set; }

    public override string ToString() => string.Format("PreviewDeleteScan '{0}' event{1}", Scan.Name, Cancel ? " CANCELLED" : "");
}
