/*
 * Defines what a clearance-profile selection control needs from its host. The host builds dynamic
 * clearance profiles against a B-spline track from a wagon composition, a custom function or NORRAVIA
 * parameters, asks the user for design or pantograph metadata, and replaces the primary track.
 * Every call is asynchronous, and only the NORRAVIA builder and the two metadata requests can return
 * null.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection;

public interface IClearanceProfileSelectionContext
{
    Task<Brimeto.Rw.Core.ClearanceProfiles.Dynamic.IDynamicClearanceProfile> CreateWagonCompositionAsync(Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model.WagonComposition comp, Brimeto.Rw.Core.ClearanceProfiles.IClearanceProfile innerProfile, Brimeto.Rw.Core.Track.BSplineTrack track, CancellationToken ct);

    Task<Brimeto.Rw.Core.ClearanceProfiles.Dynamic.IDynamicClearanceProfile> CreateCustomFunctionClearanceAsync(Dynamic.CustomFunctionMetadata meta, Brimeto.Rw.Core.Track.BSplineTrack track, CancellationToken ct);

    /// <summary>
    /// Unlike the wagon-composition and custom-function builders, this one may yield null, so
    /// callers must check the result before use.
    /// </summary>
    Task<Brimeto.Rw.Core.ClearanceProfiles.Dynamic.IDynamicClearanceProfile?> CreateNorraviaDynamicClearanceAsync(Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D.NorraviaDynamicClearanceParameters wagon, Brimeto.Rw.Core.ClearanceProfiles.IClearanceProfile innerProfile, Brimeto.Rw.Core.Track.BSplineTrack track, CancellationToken ct);

    Task<Brimeto.Rw.Core.Track.BSplineTrack?> RequestMergedDesignMetaDataFromUserAsync(Brimeto.Rw.Core.Track.BSplineTrack track, bool replaceChainageLine, log4net.ILog logger);

    Task<Brimeto.Rw.Core.Track.BSplineTrack?> RequestPantographMetaDataFromUserSelectionAsync(Brimeto.Rw.Core.Track.BSplineTrack track);

    /// <returns>True if the track has been successfully replaced, false otherwise</returns>
    Task<bool> TryReplacePrimaryTrackAsync(Brimeto.Rw.Core.Track.BSplineTrack newTrack, Func<string, string> nameSelector, log4net.ILog logger);
}
