/*
 * Routes requests from one screen to a single handler that another screen registers, so a caller
 * can get the track list, save or replace a track, add a track to an analysis, show a tool or
 * delete scan points without referencing the screen that does the work. Each kind of request has
 * one static handler slot. A Register method fills the slot, and the matching call method forwards
 * the request and returns the handler's task unchanged. Registering again overwrites the slot, so
 * the last registration wins. Every call method needs its Register method to have run first,
 * because the slots start out null.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging;

/// <summary>
/// This class allows providing coupled program modules a way to uncouple and communicate without direct dependencies. 
/// </summary>
public static class Mediator
{
    // Track messages

    private static IRequestDataHandler<ITrack[]> _trackRequestHandler;
    private static IRequestHandler<SaveNewTrackRequest, ITrack> _saveNewTrackRequestHandler;
    private static IRequestHandler<ReplaceTrackRequest, ITrack> _replaceTrackRequestHandler;

    /// <summary>
    /// All three track handlers are required. The checks and assignments run in order, so if the
    /// second argument is null, ArgumentNullException is thrown after the first slot has already
    /// been overwritten.
    /// </summary>
    public static void RegisterProjectExplorer(
        IRequestDataHandler<ITrack[]> trackRequestHandler,
        IRequestHandler<SaveNewTrackRequest, ITrack> saveNewTrackRequestHandler,
        IRequestHandler<ReplaceTrackRequest, ITrack> replaceTrackRequestHandler)
    {
        _trackRequestHandler = trackRequestHandler ?? throw new ArgumentNullException(nameof(trackRequestHandler));
        _saveNewTrackRequestHandler = saveNewTrackRequestHandler ?? throw new ArgumentNullException(nameof(saveNewTrackRequestHandler));
        _replaceTrackRequestHandler = replaceTrackRequestHandler ?? throw new ArgumentNullException(nameof(replaceTrackRequestHandler));
    }

    /// <summary>
    /// Needs RegisterProjectExplorer to have run. The array comes straight from the registered
    /// handler, with no copying or filtering here.
    /// </summary>
    public static Task<ITrack[]> GetTracksAsync() => _trackRequestHandler.HandleRequestAsync();

    public static Task<ITrack> SaveNewTrackAsync(SaveNewTrackRequest request)
    {
        // A null request fails here with ArgumentNullException in the caller, before any handler
        // code runs; the replace and add-to-analysis calls below follow the same rule.
        ArgumentNullException.ThrowIfNull(request);
        return _saveNewTrackRequestHandler.HandleRequestAsync(request);
    }

    public static Task<ITrack> ReplaceTrackAsync(ReplaceTrackRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return _replaceTrackRequestHandler.HandleRequestAsync(request);
    }

    // Analysis3D messages

    private static IRequestHandler<AddTrackToAnalysisRequest, ILinkedTrack> _addTrackToAnalysisHandler;

    /// <summary>
    /// A null handler throws before the assignment happens, so any handler registered earlier stays
    /// in place.
    /// </summary>
    public static void RegisterRootAnalysis3DNode(IRequestHandler<AddTrackToAnalysisRequest, ILinkedTrack> handler)
        => _addTrackToAnalysisHandler = handler ?? throw new ArgumentNullException(nameof(handler));

    public static Task<ILinkedTrack> AddTrackToAnalysisAsync(AddTrackToAnalysisRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return _addTrackToAnalysisHandler.HandleRequestAsync(request);
    }

    // Analysis3D/Point registration tool messages

    private static IRequestHandler<ShowAnalysis3DToolRequest>? _showToolRequestHandler;
    private static IRequestHandler<CloseAnalysisRequest>? _closeAnalysisRequestHandler;

    /// <summary>
    /// Register the analysis tool viewer.
    /// </summary>
    public static void RegisterAnalysis3DTool(
        IRequestHandler<ShowAnalysis3DToolRequest> showToolRequestHandler,
        IRequestHandler<CloseAnalysisRequest> closeAnalysisRequestHandler)
    {
        _showToolRequestHandler = showToolRequestHandler;
        _closeAnalysisRequestHandler = closeAnalysisRequestHandler;
    }

    /// <summary>
    /// Wraps the enum value in a new request, so callers pass only the tool choice.
    /// RegisterAnalysis3DTool must have stored a handler first.
    /// </summary>
    public static Task ShowTool(ShowAnalysis3DToolRequest.Tool tool)
        => _showToolRequestHandler!.HandleRequestAsync(new ShowAnalysis3DToolRequest(tool));

    /// <summary>
    /// CloseAnalysisRequest throws on a null analysis while the request is being built, so a null
    /// never reaches the handler.
    /// </summary>
    public static Task CloseAnalysis(IAnalysis3D analysis)
        => _closeAnalysisRequestHandler!.HandleRequestAsync(new CloseAnalysisRequest(analysis));

    /// <summary>
    /// Register the overhead line dialog.
    /// </summary>
    public static void RegisterOverheadLineTool(IRequestHandler<ShowOverheadLineRequest> handler)
        => _showOverheadLineRequestHandler = handler;

    private static IRequestHandler<ShowOverheadLineRequest>? _showOverheadLineRequestHandler;

    public static Task ShowOverheadLineTool(ShowOverheadLineRequest request)
        => _showOverheadLineRequestHandler!.HandleRequestAsync(request);

    // Delete Scan Points messages

    private static IRequestHandler<DeleteStationRangeRequest, long>? _deleteStationRangeHandler;

    /// <summary>
    /// Register the <see cref="ProfileTool2D"/> instance or some parent view model that creates and manages instances of this view model. 
    /// </summary>
    public static void RegisterDeleteScanPointsTool(IRequestHandler<DeleteStationRangeRequest, long> handler)
        => _deleteStationRangeHandler = handler;

    /// <summary>
    /// Enqueu a delete station range request and see if it is accepted or rejected. 
    /// </summary>
    public static Task<long> DeleteStationRange(DeleteStationRangeRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The long result comes straight from the handler registered through
        // RegisterDeleteScanPointsTool.
        return _deleteStationRangeHandler!.HandleRequestAsync(request);
    }
}
