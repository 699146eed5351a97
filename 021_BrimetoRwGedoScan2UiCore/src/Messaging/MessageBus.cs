/*
 * Broadcasts application-wide events to any number of subscribers: project loaded and closing,
 * data tree selection, scan and cloud visibility, pending scan deletion, Sde3D view opening, and
 * changes to the profile group, export group and GeoTIFF template collections. The project and
 * selection events are AsyncEvent instances whose InvokeAsync result the raise methods await or
 * return. The other events are ordinary .NET events, invoked synchronously on the raising thread.
 * Each raise method builds the argument object, logs most messages at debug level, and passes
 * either a null sender or the one the caller gives. Selection changes are debounced, and scan
 * deletion lets a subscriber veto it through the shared argument object.
 */
using System.ComponentModel;
using System.Threading;
using log4net;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging;

/// <summary>
/// Offers lightweight message passing between non-coupled, decoupled components, where one component
/// (sender/broadcaster) does not need to know what other components (receivers/subscribers) are interested
/// in such event.
/// </summary>
public static class MessageBus
{
    /// <summary>
    /// Every message logged here uses the fixed logger name MessageBus, so the log4net
    /// configuration can enable or silence them together.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger("MessageBus");

    // Project Events

    /// <summary>
    /// Fires when another project is loaded. 
    /// </summary>
    public static AsyncEvent<ProjectChangedEventArgs> ProjectLoaded = new AsyncEvent<ProjectChangedEventArgs>();

    /// <summary>
    /// Fires before the current project is closed, for example when 'saving as' or opening another project
    /// or when closing the application.
    /// </summary>
    public static AsyncEvent<ProjectChangedEventArgs> ProjectClosing = new AsyncEvent<ProjectChangedEventArgs>();

    /// <summary>
    /// Returns the InvokeAsync task without awaiting it, so the caller decides when to await. Only
    /// the args object is null-checked here, not the project inside it.
    /// </summary>
    public static ValueTask RaiseProjectLoadedAsync(ProjectChangedEventArgs args)
    {
        ArgumentNullException.ThrowIfNull(args);
        Logger.DebugFormat("ProjectLoaded: {0}", args.Project);
        return ProjectLoaded.InvokeAsync(null, args);
    }

    /// <summary>
    /// Builds the args from the project itself and awaits with ConfigureAwait(true), so this method
    /// resumes on the captured synchronization context.
    /// </summary>
    public static async ValueTask RaiseProjectClosingAsync(GedoScan2Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        Logger.DebugFormat("ProjectClosing: {0}", project);
        ProjectChangedEventArgs args = new(project);
        await ProjectClosing.InvokeAsync(null, args).ConfigureAwait(true);
    }

    // Track Messages

    /// <summary>
    /// Fires when the selection in the data tree changes. 
    /// </summary>
    public static AsyncEvent<DataTreeSelectionChangedEventArgs> DataTreeSelectionChanged = new AsyncEvent<DataTreeSelectionChangedEventArgs>();

    /// <summary>
    /// Ticket counter shared by all selection raises. It is written only through
    /// Interlocked.Increment.
    /// </summary>
    private static int _dataTreeSelectionChangedCallCount;

    public static async ValueTask RaiseDataTreeSelectionChangedAsync(ITreeViewItemViewModel[] selection)
    {
        ArgumentNullException.ThrowIfNull(selection);
        // Debounce: each call takes a ticket, waits 10 ms, and stops if a newer call has taken a
        // later ticket in the meantime. For example, three selections 3 ms apart get tickets 1, 2
        // and 3. After their delays, only the call holding ticket 3 still matches the counter, so
        // subscribers see a single event carrying the final selection.
        int counter = Interlocked.Increment(ref _dataTreeSelectionChangedCallCount);
        await Task.Delay(10).ConfigureAwait(true);
        if (counter != _dataTreeSelectionChangedCallCount)
            return; // aborted
        AsyncEvent<DataTreeSelectionChangedEventArgs>? messageBusEvent = DataTreeSelectionChanged;
        if (messageBusEvent == null)
            return;
        DataTreeSelectionChangedEventArgs args = new(selection);
        Logger.DebugFormat(
            "DataTreeSelectionChanged: {0} selected, types: [{1}]",
            args.Selection.Count,
            args.Selection.SelectedTypes);
        await messageBusEvent.InvokeAsync(null, args).ConfigureAwait(true);
    }

    // Analysis3D Messages

    /// <summary>
    /// Fires when a scan's <see cref="ILinkedScan.IsVisible"/> or a cloud's <see cref="IAnalysis3DCloud.IsVisible"/> property
    /// changes.
    /// </summary>
    public static event EventHandler<ScanDataVisibilityChangedEventArgs>? ScanDataVisibilityChanged;

    /// <summary>
    /// Notify that <paramref name="scan"/>'s properties 'IsVisible' and/or 'IsVisibleInPlanView' has changed.
    /// </summary>
    public static void RaiseScanDataVisibilityChanged(ILinkedScan scan)
        => ScanDataVisibilityChanged?.Invoke(scan, new ScanDataVisibilityChangedEventArgs(scan));

    /// <summary>
    /// Notify that <paramref name="cloud"/>'s properties 'IsVisible' and/or 'IsVisibleInPlanView' has changed.
    /// </summary>
    public static void RaiseScanDataVisibilityChanged(IAnalysis3DCloud cloud)
        => ScanDataVisibilityChanged?.Invoke(cloud, new ScanDataVisibilityChangedEventArgs(cloud));

    /// <summary>
    /// Fires before a scan gets deleted. Note that it's possible to cancel the event in which case the scan remains in the model.
    /// </summary>
    public static event EventHandler<PreviewScanDeletedEventArgs>? PreviewScanDeleted;

    /// <summary>
    /// Notify that <paramref name="scan"/> is about to be deleted.
    /// </summary>
    /// <returns>True when the scan may be deleted, false when a subscriber cancelled the deletion.</returns>
    public static bool RaisePreviewScanDeleted(IScan? scan)
    {
        // A null scan means there is nothing to veto, so deletion is allowed without raising the
        // event or logging.
        if (scan == null)
            return true;
        PreviewScanDeletedEventArgs args = new PreviewScanDeletedEventArgs(scan);
        Logger.DebugFormat("ScanIdDeleting: {0}", args);
        // All handlers share one args object and run in subscription order, so the Cancel value
        // left by the last handler decides the result. With no subscribers, Cancel stays false and
        // deletion is allowed.
        PreviewScanDeleted?.Invoke(null, args);
        return !args.Cancel;
    }

    /// <summary>
    /// Notify that an Sde3DView is about to be displayed in the user interface, and it may not be the selected item
    /// when this message event gets invoked.
    /// </summary>
    public static event EventHandler<CancelEventArgs>? Sde3DViewOpening;

    /// <summary>
    /// Notify that the Sde3DView is about to show
    /// </summary>
    public static void RaiseSde3DViewOpening(object? sender, CancelEventArgs args) => Sde3DViewOpening?.Invoke(sender, args);

    /// <summary>
    /// Fires after changes to the profile groups folder, excluding any changes to the children of the folder.
    /// </summary>
    public static event EventHandler<ProfileGroupsCollectionChangedEventArgs>? ProfileGroupsCollectionChanged;

    /// <summary>
    /// A null groups array reaches subscribers as an empty array, because the args constructor
    /// substitutes one.
    /// </summary>
    public static void RaiseProfileGroupsCollectionChanged(object? sender, IProfile2DGroup[] groups)
        => ProfileGroupsCollectionChanged?.Invoke(sender, new ProfileGroupsCollectionChangedEventArgs(groups));

    /// <summary>
    /// Fires after changes to the export groups folder, excluding any changes to the children of the folder.
    /// </summary>
    public static event EventHandler<ExportGroupsCollectionChangedEventArgs>? ExportGroupsCollectionChanged;

    public static void RaiseExportGroupsCollectionChanged(object? sender, IExport2DGroup[] groups)
        => ExportGroupsCollectionChanged?.Invoke(sender, new ExportGroupsCollectionChangedEventArgs(groups));

    public static event EventHandler? GeoTiffTemplateCollectionChanged;

    public static void RaiseGeoTiffCollectionChanged(object? sender)
        => GeoTiffTemplateCollectionChanged?.Invoke(sender, null);
}
