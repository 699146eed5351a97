/*
 * Stores the current collision result as a cloud of the active analysis under a name the user
 * enters, then saves the project. The cloud carries metadata of the station range, the profile and
 * the collision items. Coloured results built from an inspection are kept as inspection nodes.
 * Plain clouds are added to the database as new cloud ids. In both cases the tool's result is
 * cleared and the render threads are awaited before the node is added. The metadata is written
 * under the saved object's SDE guid.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition;
using Brimeto.Rw.GedoScan2.Core.CollisionTesting;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Analysis;
using Brimeto.Rw.GedoScan2.IO.Project.ClearanceProfiles;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Sde;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting.Commands
{
  internal class SaveCollisionCloudCommand: AsyncCommandBase
  {
    private readonly CollisionTool _tool;
    private readonly PointCloud3DViewModel _pointCloud3DViewModel;

    public SaveCollisionCloudCommand(CollisionTool tool, PointCloud3DViewModel pointCloud3DViewModel)
    {
      _tool = tool;
      _pointCloud3DViewModel = pointCloud3DViewModel;
      // The command is only available while a collision model exists.
      ListenOn(tool, vm => vm.SdeCollisionModel);
    }

    #region Private Properties

    private SdeRenderModel SdeCollisionModel => _tool.SdeCollisionModel;

    private IAnalysis3D ActiveAnalysisNode => _tool.ActiveAnalysis;

    #endregion

    #region AsyncCommandBase Overrides

    public override bool CanExecute(object parameter) => AppArmor.Check(202u) && SdeCollisionModel != null;

    protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
    {
      // A missing analysis, database or model ends the command silently, before the dialog is
      // shown.
      var analysis = ActiveAnalysisNode;
      if (analysis == null)
      {
        return;
      }

      GedoScan2Project project = GedoScan2Project.Current;
      Database db = project?.Database;
      if (db == null)
      {
        return;
      }

      var resultModel = SdeCollisionModel?.SdeModel;
      if (resultModel == null)
      {
        return;
      }

      // show dialog box to ask how to name the collision test results...
      var nameValidator = new NameInputValidator(analysis.LinkedScans.Select(s => s.Name).Union(analysis.Clouds.Select(s => s.Name)).ToArray());
      // Names of the analysis's linked scans and clouds go to the validator, so the dialog can
      // check the new name against them.
      var tid = new TextInputDialog(Application.Current.MainWindow, "AddAnalysis3DCloudDialog/Title", "AddAnalysis3DCloudDialog/Message", nameValidator);
      bool success = tid.ShowDialog().GetValueOrDefault(false);
      if (!success)
      {
        return;
      }

      string cloudName = tid.Text;
      // ToArray copies the collision items, so the metadata still holds them after
      // ClearCollisionCommandExecute runs below.
      var results = _tool.Collisions.ToArray();
      string trackName = _tool.ActiveAnalysis.LinkedTracks.FirstOrDefault(f => f.IsPrimaryTrack)?.Name;
      double startStation = _tool.InternalStartStation;
      double endStation = _tool.InternalEndStation;
      ClearanceProfileMetadata profile = CreateClearanceProfileMetadata();
      var collisionMetadata = new Analysis3DCollisionMetadataEntry(DateTimeOffset.Now, startStation, endStation, profile, results);
      Guid sdeGuid;

      if (resultModel.IsCreatedFromInspection())
      {
        Sde.InspectionId srcInspectionId = resultModel.ToInspectionId();

        sdeGuid = srcInspectionId.Id;
        long numPoints = srcInspectionId.PointCount;

        Logger.InfoFormat("Save {0} collisions ({1} scan points) on track '{2}' as inspection '{3}'",
          results.Length, numPoints, trackName, cloudName);

        // Disabling the extra dispose action keeps the clear below from removing the inspection id
        // from the database, so that same inspection can be attached to the new node.
        SdeCollisionModel.IsExtraDisposeActionEnabled = false;

        _tool.ClearCollisionCommandExecute(null);

        // wait for rendering thread to free the previous clouds from screen...
        await _pointCloud3DViewModel.WaitForOpenGlRenderingThreadsAsync(1000);

        Color color = GetCloudColor();
        analysis.AddInspectionNode(srcInspectionId, cloudName, Analysis3DCloudSource.Analysis, trackName, collisionMetadata, color, true);
      }
      else
      {
        // A plain cloud is copied into the database with AddCloudId only after the clear, and that
        // new id's guid identifies the saved metadata.
        Sde.Cloud srcCloud = resultModel.ToCloud();
        long numPoints = srcCloud.PointCount;

        Logger.InfoFormat("Save {0} collisions ({1} scan points) on track '{2}' as inspection '{3}'",
          results.Length, numPoints, trackName, cloudName);

        _tool.ClearCollisionCommandExecute(null);

        // wait for rendering thread to free the previous clouds from screen...
        await _pointCloud3DViewModel.WaitForOpenGlRenderingThreadsAsync(1000);
        Color color = GetCloudColor();

        Sde.CloudId dstCloudId = db.AddCloudId(srcCloud);

        sdeGuid = dstCloudId.Id;
        analysis.AddCloudNode(dstCloudId, cloudName, Analysis3DCloudSource.Analysis, trackName, collisionMetadata, color);
      }

      Logger.Info("Save collisions metadata to disk...");
      // The guid links the metadata on disk to the node just added, and the project is saved only
      // after both exist.
      collisionMetadata.Save(project.ObjectDirectory, analysis.Header, sdeGuid);
      project.Save();
    }

    /// <summary>
    /// Falls back to "???" when no static profile is selected. A wagon composition dynamic profile
    /// adds its composition; any other dynamic profile is recorded under the static name alone.
    /// </summary>
    private ClearanceProfileMetadata CreateClearanceProfileMetadata()
    {
      string name = _tool.ClearanceSelection.SelectedClearanceProfile?.Name ?? "???";
      if (_tool.ClearanceSelection.SelectedDynamicClearanceProfile is WagonCompositionClearanceProfile wagonCompositionProfile)
      {
        var composition = wagonCompositionProfile.Composition;
        return new WagonCompositionProfileMetadata(name, composition);
      }

      return new ClearanceProfileMetadata(name);
    }

    /// <summary>
    /// Returns the first of six colours that no cloud of the analysis uses yet. For example, with
    /// red and yellow taken, green is chosen. Once all six are taken, red is reused.
    /// </summary>
    private Color GetCloudColor()
    {
      Color[] candidates = new[]
      {
        Colors.Red, Colors.Yellow, Colors.Green,
        Colors.Aqua, Colors.Blue, Colors.Magenta
      };

      foreach (var color in candidates)
      {
        if (!ActiveAnalysisNode.Clouds.Any(a => a.Color.Equals(color)))
        {
          // no cloud with this color yet...
          return color;
        }
      }

      return candidates[0];
    }

    #endregion
  }
}
