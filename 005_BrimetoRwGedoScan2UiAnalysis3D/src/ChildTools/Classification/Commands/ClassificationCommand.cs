/*
 * Runs the selected classification model on the clouds loaded in the viewer, inside a modal
 * progress dialog. DoExecute checks the preconditions, keeps the database, point sets and
 * displayed linked tracks in fields for the duration of the run, and shows the dialog with this
 * command as its task. The fields are cleared again in a finally block. StoreResultCloud and
 * StoreSleeperGroups write results into the database and the active analysis, and they send UI
 * changes through the dispatcher captured at construction, so the command must be created on the
 * UI thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Threading;
using Brimeto.Rw.eCognition;
using Brimeto.Rw.eCognition.Rail;
using Brimeto.Rw.GedoScan2.Core.Utils;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Models;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Commands
{
  // ReSharper disable once InconsistentNaming
  [SupportedOSPlatform("Windows")]
  public sealed partial class ClassificationCommand : CommandBase, IProgressAsyncTask
  {
    private readonly ClassificationTool _tool;
    private readonly Dispatcher _dispatcher;

    private Brimeto.Sde.Database? _db;
    private Brimeto.Sde.IMergeablePointSet[]? _pointSets;
    private ClassificationJobBase? _classificationJob;
    private ILinkedTrack[]? _linkedTracks;
    private ClassificationResult? _result;

    /// <summary>
    /// Constructor taking the tool
    /// </summary>
    /// <param name="tool">the viewmodel</param>
    public ClassificationCommand(ClassificationTool tool)
    {
      _tool = tool ?? throw new ArgumentNullException(nameof(tool));
      ListenOn(tool, vm => vm.SelectedModel);
      _dispatcher = Dispatcher.CurrentDispatcher;
    }

    internal IAnalysis3D? ActiveAnalysis => _tool.ActiveAnalysis;

    /// <inheritdoc />
    public override bool CanExecute(object? parameter)
    {
      if (!_tool.IsECognitionInstalled) return false;

      // Besides the installed engine, a run needs the license check, a selected model and that
      // model's own CanExecute.
      return AppArmor.Check(202u)
             && _tool.SelectedModel != null
             && _tool.SelectedModel.CanExecute;
    }

    /// <inheritdoc />
    protected override void DoExecute(object? parameter)
    {
      if (_tool.NamePropertyValidationRevealsErrors()) return;

      var model = _tool.SelectedModel;
      var classes = model?.Classes;
      // Nothing runs without at least one checked class. A model that reports validation errors
      // through INotifyDataErrorInfo is rejected on the next line.
      if (classes == null || !classes.Any(c => c.IsChecked)) return;

      var modelVm = model as INotifyDataErrorInfo;
      if (modelVm is { HasErrors: true }) return;

      _result = null;
      _db = GedoScan2Project.Current.Database;
      _pointSets = _tool.PointCloud3DViewModel.PointCloudModels.Select(s => s.SdePointSet).ToArray();
      _linkedTracks = _tool.ActiveAnalysis!.LinkedTracks.Where(w => w.IsDisplayed).ToArray();
      // With no point clouds in the viewer there is nothing to classify.
      if (_pointSets.Length == 0) return;

      try
      {
        var header = Localizer.Get("ClassificationTool/Header");
        var pd = new ProgressDialog(
          header,
          this,
          true
        );
        // ReSharper disable once PossibleInvalidOperationException
        if (!pd.ShowDialog().GetValueOrDefault() || _result == null)
        {
          if (pd.Exception != null)
          {
            Dialogs.Show(Localizer.Get("ClassificationTool/ClassificationFaulted"), header, MessageBoxButton.OK, MessageBoxImage.Error);
          }

          return;
        }

        Logger.Info("synchronize metadata");
        // Metadata is saved only after a successful run that produced a result.
        ActiveAnalysis!.SynchronizeMetadataAndSaveProject();
      }
      finally
      {
        _db = null;
        _pointSets = null;
        _linkedTracks = null;
        _result = null;
        _classificationJob?.Dispose();
      }
    }

    private static void ReportSubProgress(IProgress<ProgressInfo> parentCallback, int eCogProgress, string message)
    {
      // Scales the engine's progress by 0.98 and rounds it, so 50 reports 49 and 100 reports 98.
      var progress = (int) Math.Round(0.98 * eCogProgress);
      parentCallback.Report(new ProgressInfo(message, progress));
    }

    /// <summary>
    /// Adds one class cloud to the database and to the active analysis, but only when the class
    /// belongs to the selected model and is checked.
    /// </summary>
    private void StoreResultCloud(ECognitionClass clazz, Brimeto.Sde.Cloud cloud)
    {
      var analysis = ActiveAnalysis;
      var classVm = _tool.SelectedModel?.Classes.FirstOrDefault(f => f.Class == clazz);
      if (analysis == null || classVm == null || !classVm.IsChecked) return;

      var nodeName = classVm.Name;
      var color = classVm.DefaultColor;
      var source = classVm.AnalysisCloudSource;

      if (String.IsNullOrWhiteSpace(nodeName))
      {
        nodeName = clazz.ToString();
      }

      // Appends "+" until the name is unique. With "Rails" and "Rails+" already present, the new
      // node becomes "Rails++".
      while (analysis.Clouds.Any(a => a.Name == nodeName))
      {
        // ensure we do not have a duplicate node name
        nodeName += "+";
      }

      var seuratClass = ConvertECognitionClassToSeurat(clazz);
      cloud.Layer = (int) seuratClass;
      if (cloud.Layer != (int) clazz)
      {
        Logger.InfoFormat("Convert eCog class {0} {1} to Reality Capture class {2} {3}", (int) clazz, clazz, cloud.Layer, seuratClass);
      }

      var cid = _db!.AddCloudId(cloud);
      // The node is added synchronously on the captured dispatcher's thread, after the cloud is
      // already in the database.
      _dispatcher.Invoke(() =>
      {
        analysis.AddCloudNode(
          cid,
          nodeName,
          source,
          color);
      });
    }

    private static RealityCaptureClass ConvertECognitionClassToSeurat(ECognitionClass clazz)
    {
      // A plain enum cast, so the integer value stays the same.
      return (RealityCaptureClass) clazz;
    }

    /// <summary>
    /// Passes the sleeper groups, each paired with its linked track, to the tool's detection
    /// results. Nothing is passed when no group has data, but once at least one has data, every
    /// group is included.
    /// </summary>
    private void StoreSleeperGroups(RailClassificationModel model, RailClassificationResult? result)
    {
      var sleeperGroups = result?.SleeperGroups;
      if (sleeperGroups == null || !sleeperGroups.Any(a => a.HasData)) return;

      var name = model.Sleepers.Name;
      if (String.IsNullOrWhiteSpace(name))
        name = ECognitionClass.Sleeper.ToString();

      var groupsWithTrack = new System.Collections.Generic.Dictionary<RailClassificationSleeperGroup, ILinkedTrack>();
      foreach (var group in sleeperGroups)
      {
        // TrackIndex is a position in the displayed linked tracks captured at the start of the
        // run. An index outside that array throws, and a group that appears twice makes Add throw.
        var linkedTrack = _linkedTracks![group.TrackIndex];
        groupsWithTrack.Add(group, linkedTrack);
      }

      _dispatcher.Invoke(() =>
      {
        _tool.SleeperDetectionResults.Set(groupsWithTrack, name!);
      });
    }
  }
}
