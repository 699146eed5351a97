/*
 * The task half of ClassificationCommand that the progress dialog runs: the viewer's point sets
 * are merged into one input cloud, the selected model's job runs on the engine along the displayed
 * linked tracks, and each resulting class cloud and, for the rail model, the sleeper groups are
 * stored. The engine's progress reaches the dialog through ReportSubProgress.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.eCognition.Rail;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Models;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Commands
{
  public sealed partial class ClassificationCommand
  {
    /// <inheritdoc />
    public async Task RunAsync(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
    {
      var model = _tool.SelectedModel ?? throw new InvalidOperationException("no classification model");
      var eCog = _tool.ECogInstance ?? throw new InvalidOperationException("eCognition is not initialized");
      var message = Localizer.Get("ClassificationTool/Header");

      using var inputCloud = new Brimeto.Sde.Cloud(_pointSets!);
      var tracks = _linkedTracks!.Select(t => t.Track).Where(t => t != null).ToArray();

      _classificationJob = model.CreateClassificationJob(eCog, _db!, inputCloud, tracks!);
      var result = await _classificationJob.RunAsync(
        new Progress<int>(p => ReportSubProgress(progressCallback, p, message)),
        s => Logger.Info(s),
        ct);
      if (result == null) return;

      foreach (var (clazz, cloud) in result.ClassificationResults)
      {
        StoreResultCloud(clazz, cloud);
      }

      if (model is RailClassificationModel railModel)
      {
        StoreSleeperGroups(railModel, result as RailClassificationResult);
      }

      _result = result;
    }
  }
}
