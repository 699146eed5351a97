/*
 * Lets the user pick a design track to merge into the measured primary track of a 3D analysis,
 * then saves the merged track and makes it the analysis's primary track. PrepareAsync collects
 * candidate tracks through Mediator and filters them with DesignTrackFilter. TrySelectTrack shows
 * a selection dialog and builds MergedResultTrack. TryReplacePrimaryTrackAsync writes that track
 * to a file, adds it to the analysis and waits for the primary track to switch. The calls must run
 * in this order, because the instance replace overload uses the merged track from a successful
 * selection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.TrackSelector;
using Brimeto.Rw.IO;
using Brimeto.Rw.IO.Track.Factory;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic
{
  internal sealed class DesignTrackLoader
  {
    private readonly ILog _logger;
    private readonly IAnalysis3D _activeAnalysisNode;

    /// <summary>
    /// Only the 3D analysis context is supported; any other context throws NotSupportedException.
    /// </summary>
    internal static async Task<DesignTrackLoader> PrepareAsync(IClearanceProfileSelectionContext ctx, BSplineTrack track, ILog logger)
    {
      switch (ctx)
      {
        case ClearanceProfileSelectionFor3DAnalysis c3d:
        {
          var activeAnalysis = c3d.ActiveAnalysisNode;

          // The filter runs lazily here; the constructor's ToArray evaluates it once, so each
          // candidate is tested and logged only one time.
          var candidates = (await Mediator.GetTracksAsync().ConfigureAwait(false))
            .Where(w => DesignTrackFilter(w, track, logger))
            ;

          return new DesignTrackLoader(activeAnalysis, track, candidates, logger);
        }

        default:
          throw new NotSupportedException(ctx.GetType().Name);
      }
    }

    private DesignTrackLoader(IAnalysis3D activeAnalysisNode, BSplineTrack track, 
      System.Collections.Generic.IEnumerable<ITrack> designTrackCandidates, ILog logger)
    {
      _logger = logger;
      // Throws when there is no active analysis, no track, or when the analysis has no named
      // primary track.
      _activeAnalysisNode = activeAnalysisNode ?? throw new ArgumentNullException(nameof(activeAnalysisNode));

      OriginalPrimaryTrack = track ?? throw new InvalidOperationException();
      OriginalTrackName = activeAnalysisNode.PrimaryTrack?.Name ?? throw new InvalidOperationException();
      DesignTrackCandidates = designTrackCandidates.ToArray();
    }

    public BSplineTrack OriginalPrimaryTrack { get; }
    public string OriginalTrackName { get; }
    public ITrack[] DesignTrackCandidates { get; }

    public BSplineTrack SelectedDesignTrack { get; private set; }

    public BSplineTrack MergedResultTrack { get; private set; }

    public bool TrySelectTrack(bool replaceChainageLine)
    {
      // Can succeed only once: a second call after a successful selection throws. A cancelled or
      // null selection leaves SelectedDesignTrack null and allows another try.
      if (SelectedDesignTrack != null) throw new InvalidOperationException("method was called already");

      // With no candidates the user is told so, and false is returned without opening the
      // selector.
      if (DesignTrackCandidates.Length == 0)
      {
        _logger.Info("track selection - no tracks available");
        Dialogs.Show(Localizer.Get("CollisionTool/DesignTrackSelectionNoTracksMessage"),
          Localizer.Get("CollisionTool/DesignTrackSelectionNoTracksTitle"));

        return false;
      }

      var title = Localizer.Get("CollisionTool/DesignTrackSelectionTitle");
      
      var trackSelectionDialog = new TrackSelectionDialog(DesignTrackCandidates, title);
      if (trackSelectionDialog.ShowDialog() != true)
      {
        _logger.Info("track selection - canceled");
        return false;
      }

      if (trackSelectionDialog.SelectedTrack?.Track == null)
      {
        _logger.Warn("track selection - null selected");
        return false;
      }

      SelectedDesignTrack = trackSelectionDialog.SelectedTrack.Track;
      _logger.InfoFormat("track selection - '{0}' was selected", trackSelectionDialog.SelectedTrack.Name);

      // replaceChainageLine is passed straight to the factory that merges the design metadata into
      // the original primary track.
      MergedResultTrack = BSplineTrackFactory.CreateTrackWithDesignMetadata(OriginalPrimaryTrack, SelectedDesignTrack, replaceChainageLine);

      return true;
    }

    /// <summary>
    /// Uses MergedResultTrack, so it depends on TrySelectTrack having returned true first.
    /// </summary>
    public Task<bool> TryReplacePrimaryTrackAsync(string trackName) =>
      TryReplacePrimaryTrackAsync(_activeAnalysisNode, MergedResultTrack, trackName, _logger);


    public static async Task<bool> TryReplacePrimaryTrackAsync(IAnalysis3D activeAnalysis, BSplineTrack mergedTrack, string trackName, ILog logger)
    {
      if (activeAnalysis == null) ArgumentNullException.ThrowIfNull(nameof(activeAnalysis));
      if (mergedTrack == null) ArgumentNullException.ThrowIfNull(nameof(mergedTrack));
      if (string.IsNullOrWhiteSpace(trackName)) ArgumentNullException.ThrowIfNull(nameof(trackName));

      // Without a current project the file goes to the working directory; File.Create overwrites
      // any existing file of that name.
      var trackFile = Path.Combine(GedoScan2Project.Current?.TracksDirectory ?? ".", trackName + ".track");

      logger.InfoFormat("track writing '{0}'...", trackFile);
      await using (var trackStream = File.Create(trackFile))
      {
        BSplineTrack.ToStream(mergedTrack, trackStream);
      }

      logger.Info("add track 2 analysis - requesting...");
      // Asks the analysis to add the track and select it as primary; a returned name other than
      // trackName is treated as failure and throws.
      var addedTrack = await Mediator.AddTrackToAnalysisAsync(new AddTrackToAnalysisRequest(mergedTrack, trackName, activeAnalysis)
      {
        SelectAsPrimaryTrack = true
      });
      logger.InfoFormat("track 2 analysis - {0}", addedTrack);

      if (addedTrack.Name != trackName)
        throw new System.ApplicationException($"failed to add track to analysis ({addedTrack.Name} != {trackName})");

      // The primary track may switch only after the request returns, so it is polled every 100 ms
      // for about one second, and false is returned if it has not switched by then. Example: a
      // switch at 250 ms is seen by the check near 300 ms, and true is returned.
      var sw = System.Diagnostics.Stopwatch.StartNew();
      string currentPrimaryTrackName;
      while ((currentPrimaryTrackName = activeAnalysis.PrimaryTrack?.Name) != trackName && sw.ElapsedMilliseconds < 1000)
      {
        logger.WarnFormat("primary track not updated, yet ({0} != {1})", currentPrimaryTrackName, trackName);
        await Task.Delay(100);
      }

      return currentPrimaryTrackName == trackName;
    }

    /// <summary>
    /// Accepts only tracks loaded from a file that carry metadata and whose test merge with the
    /// primary track succeeds, with or without unmatching chainages; each candidate is logged as
    /// accepted, or as rejected with the reason.
    /// </summary>
    private static bool DesignTrackFilter(ITrack w, BSplineTrack primaryTrack, ILog logger)
    {
      var candidateTrack = w?.Track;
      if (candidateTrack == null || candidateTrack.TrackSource != BSplineTrackSource.File || !candidateTrack.Metadata.HasMetadata) return false;

      var result = MeasuredTrackWithDesignMetadataFactory.TestMerge(primaryTrack, candidateTrack);

      switch (result)
      {
        case MeasuredTrackWithDesignMetadataFactory.MergeTestResult.Valid:
        case MeasuredTrackWithDesignMetadataFactory.MergeTestResult.ValidPartial:
          logger.InfoFormat(" + track '{0}' is a valid option", w.Name);
          return true;

        default:
          logger.InfoFormat(" - track '{0}' cannot be used: {1}", w.Name, result);
          return false;
      }
    }
  }
}
