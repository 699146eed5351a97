/*
 * Calculates a dynamic clearance from a custom function file for the current track, first asking
 * the user for any design or pantograph metadata the file needs. The file extension decides which
 * licence feature allows the command. When metadata is merged, the new track replaces the primary
 * track under its name with D appended, and the calculation then runs on whichever track the tool
 * holds afterwards. The result becomes the selected dynamic profile and the static selection
 * becomes the empty profile, between the started and completed events.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Commands;

internal class LoadCustomFunctionClearanceCommand : AsyncCommandBase
{
    private readonly ClearanceProfileSelectionViewModel _tool;

    public LoadCustomFunctionClearanceCommand(ClearanceProfileSelectionViewModel tool)
    {
        _tool = tool ?? throw new ArgumentNullException(nameof(tool));
        this.ListenOn(tool, vm => vm.CurrentTrack);
    }

    public IClearanceProfileSelectionContext Context => _tool.Context;
    public BSplineTrack? PrimaryTrack => _tool.CurrentTrack;

    public override bool CanExecute(object parameter)
    {
        // The command is disabled for any other parameter type, without a track, or for an
        // extension other than the three listed; the match ignores case, so ".SBB" counts as
        // ".sbb".
        var meta = parameter as CustomFunctionMetadata;
        if (meta == null || PrimaryTrack == null) return false;

        var extension = meta.FileExtension.ToLowerInvariant();

        return extension switch
        {
            ".sbb" => AppArmor.Check(208u),
            ".cis" => AppArmor.Check(209u),
            ".nouvlr" => AppArmor.Check(211u),
            _ => false
        };
    }

    protected override async Task ExecuteAsync(object? parameter, CancellationToken ct)
    {
        var meta = (CustomFunctionMetadata)parameter;
        var track = PrimaryTrack;
        // The command ends silently when the file named in the metadata does not exist or no track
        // is loaded.
        if (meta == null || !File.Exists(meta.FileName) || track == null) return;

        bool requestUpdatedTrack = false;

        // Design data is asked for only when the file needs it and the track has none; a null
        // result from the request stops the command.
        if (meta.IsDesignTrackRequired && !track.Metadata.HasMetadata)
        {
            Logger.Info("request design metadata");
            bool useArBuesAbweichung = string.Equals(meta.FileExtension, ".nouvlr", StringComparison.OrdinalIgnoreCase);
            track = await Context.RequestMergedDesignMetaDataFromUserAsync(track, useArBuesAbweichung, Logger);
            if (track == null) return;
            Logger.Info("track merged");
            requestUpdatedTrack = true;
        }

        // This runs against the track returned by the design step whenever that step ran.
        if (NeedsPantographHeightFromFile(meta, track!))
        {
            Logger.Info("request pantograph metadata");
            track = await Context.RequestPantographMetaDataFromUserSelectionAsync(track);
            if (track == null) return;
            Logger.Info("track merged");
            requestUpdatedTrack = true;
        }

        // Only a merged track needs replacing; if the replacement reports false, nothing is
        // calculated.
        if (requestUpdatedTrack)
        {
            var ret = await _tool.Context.TryReplacePrimaryTrackAsync(
                                track,
                                trackName => trackName + "D", // 'D' appended
                                Logger
                            );
            if(ret is false) return;

            // The track is read back from the tool, so the calculation uses the primary track as
            // it stands after the replacement.
            track = PrimaryTrack!;
        }

        await LoadCustomClearanceAsync(meta, track, ct);
    }

    private async Task LoadCustomClearanceAsync(CustomFunctionMetadata meta,
                                                BSplineTrack? track,
                                                CancellationToken ct)
    {
        _tool.RaiseDynamicClearanceCalculationStarted(this);
        try
        {
            var dynamicClearance = await Context.CreateCustomFunctionClearanceAsync(meta, track, ct);
            if (ct.IsCancellationRequested) 
                return;

            // Setting the empty profile also keeps the vehicle-parameter command disabled, because
            // its CanExecute rejects EmptyClearanceProfile.
            _tool.SelectedClearanceProfile = _tool.GetOrCreateEmptyProfile();
            _tool.SelectedDynamicClearanceProfile = dynamicClearance;
        }
        catch (OperationCanceledException)
        {
            // no log required, user initiated
        }
        finally
        {
            _tool.RaiseDynamicClearanceCalculationCompleted(this);
        }
    }

    private static bool NeedsPantographHeightFromFile(CustomFunctionMetadata meta, BSplineTrack track)
    {
        // This is true only when the file needs pantograph heights and the track has no interval
        // item of that type; a single PantographHeightElement anywhere on the track is enough to
        // skip the prompt.
        return meta.IsNouvlrPantographHeightRequired &&
               !track.Metadata.IntervalItems
                  .OfType<PantographHeightElement>()
                  .Any();
    }
}
