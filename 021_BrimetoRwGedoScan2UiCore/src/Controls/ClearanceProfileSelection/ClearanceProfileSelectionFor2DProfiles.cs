/*
 * Builds dynamic clearance profiles for a 2D section page, where every profile is evaluated at the
 * one position given by the active track info. Wagon composition and NORRAVIA wagon profiles are
 * created synchronously at that info's local station and returned as completed tasks. Custom
 * functions are loaded asynchronously and then evaluated at the same info. Requests for design or
 * pantograph metadata, and for replacing the primary track, are refused with
 * InvalidOperationException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.CustomFunction;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection;

/// <summary>
/// Implementation of <see cref="IClearanceProfileSelectionContext"/> for the 2D profile settings page.
/// </summary>
public sealed class ClearanceProfileSelectionFor2DProfiles : IClearanceProfileSelectionContext
{
    public ClearanceProfileSelectionFor2DProfiles(ITrackInfo activeTrackInfo)
    {
        // A null info is rejected here so the create methods can rely on it.
        ActiveTrackInfo = activeTrackInfo ?? throw new ArgumentNullException(nameof(activeTrackInfo));
    }

    public ITrackInfo ActiveTrackInfo { get; }

    public Task<IDynamicClearanceProfile> CreateWagonCompositionAsync(WagonComposition comp,
                                                                      IClearanceProfile innerProfile, BSplineTrack track, CancellationToken ct)
    {
        // ActiveTrackInfo must also implement ILocalTrackInfo, otherwise this cast throws
        // InvalidCastException; comp?.Name below lets a null composition reach Create with a null
        // name.
        var localStation = ((ILocalTrackInfo)ActiveTrackInfo).LocalStation;
        IDynamicClearanceProfile profile = SimpleDynamicClearanceProfile.Create(
            comp?.Name, comp, innerProfile, track, localStation
        );
        return Task.FromResult(profile);
    }

    public async Task<IDynamicClearanceProfile> CreateCustomFunctionClearanceAsync(
        CustomFunctionMetadata meta, BSplineTrack track, CancellationToken ct)
    {
        // Only loading the function takes the token; the profile itself is built at the single
        // active position.
        var function = await meta.LoadFuncAsync(ct);
        return CustomFunctionClearanceProfile.CreateSimple(meta.FileName, meta.Name, function, track, ActiveTrackInfo);
    }

    public Task<IDynamicClearanceProfile> CreateNorraviaDynamicClearanceAsync(
        NorraviaDynamicClearanceParameters wagon, IClearanceProfile innerProfile, BSplineTrack track, CancellationToken ct)
    {
        var localStation = ((ILocalTrackInfo)ActiveTrackInfo).LocalStation;
        IDynamicClearanceProfile profile = NorraviaDynamicClearanceProfile2.CreateShort(track, localStation, wagon, innerProfile);
        return Task.FromResult(profile);
    }

    /// <summary>
    /// These methods are not async, so the exception is thrown at the call itself rather than
    /// stored in a returned task.
    /// </summary>
    public Task<BSplineTrack> RequestMergedDesignMetaDataFromUserAsync(BSplineTrack track, bool replaceChainageLine, ILog logger)
    {
        // For the 2D profile case, we must not support design data
        throw new InvalidOperationException("The section(s) are not based on the design alignment. Please re-create the sections using design alignment.");
    }

    public Task<BSplineTrack> RequestPantographMetaDataFromUserSelectionAsync(BSplineTrack track)
    {
        throw new InvalidOperationException("The section(s) are not based on the pantograph-enabled alignment. Please re-create the sections using the pantograph alignment.");
    }

    public Task<bool> TryReplacePrimaryTrackAsync(BSplineTrack newTrack, Func<string, string> nameSelector, ILog logger)
    {
        // Replacing the primary track is refused for 2D sections as well.
        throw new InvalidOperationException();
    }
}
