/*
 * Manages render items: it queues updates, returns the current list with a flag for pending
 * updates, and can be reinitialized.
 */
using System.Collections.Generic;
using Brimeto.Sde;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.SdeViewer.Internal;

internal interface ISdeRenderListManager
{
    long ScanPointsOnDisplay { get; }

    List GetRenderList(out bool updatesAreQueued);
    void Reinitialize();
    void QueueUpdateTask(SdeRenderModel[] items);
}
