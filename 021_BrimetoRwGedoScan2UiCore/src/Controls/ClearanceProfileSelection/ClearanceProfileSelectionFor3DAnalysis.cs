/*
 * Builds dynamic clearance profiles along a whole track for the 3D analysis, reporting progress
 * through one shared callback and honouring cancellation. Composition and custom-function profiles
 * are constructed on the thread pool, while NORRAVIA profiles use their own asynchronous factory. The
 * analysis node is fetched through a delegate on each use, so design-track loading, pantograph
 * import from a CSV file and primary-track replacement act on the current node.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.CustomFunction;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.IO.Scripting.NouvLR;
using Brimeto.Rw.Wpf.Core;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection;

/// <summary>
/// Implementation of <see cref="IClearanceProfileSelectionContext"/> for the 3D dynamic analysis settings.
/// </summary>
public sealed class ClearanceProfileSelectionFor3DAnalysis : IClearanceProfileSelectionContext
{
    /// <summary>
    /// Invoked on every ActiveAnalysisNode read rather than cached, so a node swapped later is
    /// picked up.
    /// </summary>
    private readonly Func<IAnalysis3D> _getAnalysisFunc;

    public ClearanceProfileSelectionFor3DAnalysis(Func<IAnalysis3D> getAnalysisFunc, IProgress<int> progressCallback)
    {
        _getAnalysisFunc = getAnalysisFunc ?? throw new ArgumentNullException(nameof(getAnalysisFunc));
        ProgressCallback = progressCallback ?? throw new ArgumentNullException(nameof(progressCallback));
    }

    public IAnalysis3D ActiveAnalysisNode => _getAnalysisFunc();

    public IProgress<int> ProgressCallback { get; }

    public Task<IDynamicClearanceProfile> CreateWagonCompositionAsync(WagonComposition comp,
                                                                      IClearanceProfile innerProfile, BSplineTrack track, CancellationToken ct)
    {
        // Passing ct to Task.Run as well means a token that is already cancelled yields a
        // cancelled task without running Create.
        return Task.Run<IDynamicClearanceProfile>(() => WagonCompositionClearanceProfile.Create(
            innerProfile, comp, track, ProgressCallback, ct), ct
        );
    }

    public async Task<IDynamicClearanceProfile> CreateCustomFunctionClearanceAsync(
        CustomFunctionMetadata meta, BSplineTrack track, CancellationToken ct)
    {
        // The function is loaded first on the caller's context, and only the evaluation is moved
        // to the thread pool.
        var function = await meta.LoadFuncAsync(ct);
        return await Task.Run(() => CustomFunctionClearanceProfile.Create(
            meta.FileName, meta.Name, function, track, ProgressCallback, ct), ct
        );
    }

    public Task<IDynamicClearanceProfile> CreateNorraviaDynamicClearanceAsync(
        NorraviaDynamicClearanceParameters wagon, IClearanceProfile innerProfile, BSplineTrack track, CancellationToken ct)
    {
        return NorraviaDynamicClearanceProfile2.CreateAsync(track, wagon, innerProfile, ProgressCallback, ct);
    }

    public async Task<BSplineTrack> RequestMergedDesignMetaDataFromUserAsync(BSplineTrack track, bool replaceChainageLine, ILog logger)
    {
        // PrepareAsync receives this context; a false TrySelectTrack result reaches the caller as
        // null rather than as an exception.
        var loader = await DesignTrackLoader.PrepareAsync(this, track, logger);
        bool success = loader.TrySelectTrack(replaceChainageLine);
        return success ? loader.MergedResultTrack : null;
    }

    public Task<BSplineTrack> RequestPantographMetaDataFromUserSelectionAsync(BSplineTrack track)
    {
        const string csvFilters = "CSV files|*.csv";
        // A cancelled dialog returns null; otherwise the CSV is read synchronously on the calling
        // thread, and the returned track replaces the parameter.
        bool success = Dialogs.OpenFile(csvFilters, out string selectedPath);
        if (!success)
        {
            return Task.FromResult<BSplineTrack>(null);
        }
        track = NouvlrPantographCsvReader.LoadPantographHeight(track, selectedPath);
        return Task.FromResult(track);
    }

    public Task<bool> TryReplacePrimaryTrackAsync(BSplineTrack newTrack, Func<string, string> nameSelector, ILog logger)
    {
        IAnalysis3D node = ActiveAnalysisNode;
        // With no node or no primary track, nameSelector receives null and must handle it.
        string oldName = node?.PrimaryTrack?.Name;
        string newName = nameSelector(oldName);
        return DesignTrackLoader.TryReplacePrimaryTrackAsync(node, newTrack, newName, logger);
    }
}
