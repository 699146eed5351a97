/*
 * Reports a visibility change for exactly one source: either a linked scan or a point cloud. Each
 * constructor takes one kind, rejects null and sets the other property to null, so a handler can
 * branch on which of Scan and Cloud is non-null. MessageBus picks the constructor through its two
 * RaiseScanDataVisibilityChanged overloads and passes the same object as the event sender.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

/// <summary>
/// Contains parameters for the <see cref="MessageBus.ScanDataVisibilityChanged"/> event.
/// </summary>
public sealed class ScanDataVisibilityChangedEventArgs
{
    /// <summary>
    /// Create a new instance of <see cref="ScanDataVisibilityChangedEventArgs"/>.
    /// </summary>
    /// <remarks>The sender of the event has to make sure that this constructor gets called
    /// only when <see cref="ILinkedScan.IsVisible"/> of visibility-related properties have changed.</remarks>
    /// <param name="scan">The linked scan with changed visibility properties.</param>
    public ScanDataVisibilityChangedEventArgs(ILinkedScan scan)
    {
        Scan = scan ?? throw new ArgumentNullException(nameof(scan));
        Cloud = null;
    }

    /// <summary>
    /// Create a new instance of <see cref="ScanDataVisibilityChangedEventArgs"/>.
    /// </summary>
    /// <remarks>The sender of the event has to make sure that this constructor gets called
    /// only when <see cref="ILinkedScan.IsVisible"/> of visibility-related properties have changed.</remarks>
    /// <param name="cloud">The point cloud with changed visibility properties.</param>
    public ScanDataVisibilityChangedEventArgs(IAnalysis3DCloud cloud)
    {
        Scan = null;
        Cloud = cloud ?? throw new ArgumentNullException(nameof(cloud));
    }

    /// <summary>
    /// The scan or null when a point cloud has changed its visiblity.
    /// </summary>
    public ILinkedScan? Scan { get; }

    /// <summary>
    /// The point cloud or null when its linked scan has changed its visiblity. 
    /// </summary>
    public IAnalysis3DCloud? Cloud { get; }
}
