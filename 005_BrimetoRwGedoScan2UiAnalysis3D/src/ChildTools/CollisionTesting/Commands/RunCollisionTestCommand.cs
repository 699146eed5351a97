/*
 * Runs a clearance collision test of the selected profile against the point sets of the 3D view,
 * between the tool's internal start and end stations. It then shows the result as a render model
 * and fills the tool's collision lists. The track is tested in sections of about 10 m, one after
 * another, so cancellation is checked between sections. The collision points of all sections are
 * merged into one cloud. Any earlier result is cleared first, and the render threads are awaited
 * so old clouds leave the screen. Status and Progress are written back to the tool and always
 * reset at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.CollisionTesting;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.ColorPalettes;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Sde;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using ColorF = Brimeto.Sde.Ext.Color;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting.Commands
{
  internal sealed class RunCollisionTestCommand: AsyncCommandBase
  {
    private readonly CollisionTool _tool;
    private readonly PointCloud3DViewModel _pointCloud3DViewModel;

    public RunCollisionTestCommand(CollisionTool tool, PointCloud3DViewModel pointCloud3DViewModel)
    {
      _tool = tool;
      _pointCloud3DViewModel = pointCloud3DViewModel;
      // CanExecute depends on the database, the selected profile, the track and the station
      // range's validation, so each of them is watched.
      ListenOn(tool, vm => vm.SdeDatabase);
      ListenOn(tool.ClearanceSelection, vm => vm.SelectedClearanceProfile);
      ListenOn(tool.StationRange, vm => vm.Track);
      ListenOnValidationErrors(tool.StationRange);
    }

    #region Private Properties

    private CollisionStatus Status
    {
      set => _tool.Status = value;
    }

    private int Progress
    {
      set => _tool.Progress = value;
    }

    private SdeRenderModel SdeCollisionModel
    {
      get => _tool.SdeCollisionModel;
      set => _tool.SdeCollisionModel = value;
    }

    private ObservableCollection<CollisionTestResultItem> AllCollisions => _tool.Collisions;

    private ObservableCollection<CollisionTestResultItem> CollisionClusters => _tool.CollisionClusters;

    private CollisionTestResultItem SelectedCollisionCluster
    {
      set => _tool.SelectedCollisionCluster = value;
    }

    private BSplineTrack CurrentTrack => _tool.StationRange.Track;

    private IClearanceProfile ClearanceProfile => _tool.ClearanceSelection.SelectedClearanceProfile;

    private IDynamicClearanceProfile DynamicClearanceProfile => _tool.ClearanceSelection.SelectedDynamicClearanceProfile;

    #endregion

    public override bool CanExecute(object parameter)
    {
      if (!AppArmor.Check(202u) || _tool.SdeDatabase == null || _tool.StationRange.HasErrors)
      {
        return false;
      }

      return ClearanceProfile != null && CurrentTrack != null;
    }

    protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
    {
      // The same stopwatch goes to RunCollisionTestAsync, which logs elapsed times and splits the
      // total time into test and colorization shares.
      var sw = Stopwatch.StartNew();
      Status = CollisionStatus.Starting;
      Progress = 0;

      try
      {
        await RunCollisionTestAsync(sw, ct);
        sw.Stop();
      }
      finally
      {
        Logger.InfoFormat("Collision Test Done after {0}", sw.Elapsed);

        // The finally block runs on success, cancellation and exceptions alike. The tool therefore
        // always returns to Idle with Progress -1. It then selects the first cluster, or null when
        // the test found none or ended early.
        Status = CollisionStatus.Idle;
        Progress = -1;

        SelectedCollisionCluster = CollisionClusters.FirstOrDefault();
      }
    }

    private async Task RunCollisionTestAsync(Stopwatch sw, CancellationToken ct)
    {
      // A leftover model or non-empty lists mean an earlier result is still present. Clearing it
      // first keeps old and new collisions from mixing in the lists.
      if (SdeCollisionModel != null || CollisionClusters.Count > 0 || AllCollisions.Count > 0)
      {
        Logger.Debug("Remove previous collision cloud...");

        _tool.ClearCollisionCommandExecute(null);

        // wait for rendering thread to remove previous clouds from screen & memory...
        await _pointCloud3DViewModel.WaitForOpenGlRenderingThreadsAsync(1000);
      }

      Logger.Info("Start collision test...");

      BSplineTrack currentTrack = CurrentTrack;
      double startStation = _tool.InternalStartStation;
      double endStation = _tool.InternalEndStation;
      // With no point sets the method returns while Status is still Starting, and the finally
      // block in ExecuteAsync resets it.
      var pointSets = _pointCloud3DViewModel.PointCloudModels.Select(s => s.SdePointSet).ToArray();
      if (pointSets.Length == 0)
      {
        Logger.Warn("No visible scans");
        return;
      }

      Status = CollisionStatus.Running;
      // A Progress<int> created here posts each report through the calling thread's
      // synchronization context before setting the tool's Progress.
      var progress = new Progress<int>(i =>
      {
        Progress = i;
      });
      const double partialTrackLength = 10.0;

      // A selected dynamic profile takes precedence; the static profile is used only when no
      // dynamic profile is chosen.
      IClearanceProfile profile = DynamicClearanceProfile ?? ClearanceProfile;
      bool cloudCache = _tool.CloudCache;
      var partialCollisionClouds = new List<Sde.Cloud>();
      long numCollisions = 0;
      var collisionTest = new CollisionTest(pointSets, currentTrack, startStation, endStation, profile, cloudCache, progress, ct);
      
      // With the cloud cache off, an SdeLoadingManagerPause is held for the whole sectioned run
      // and disposed after it. With the cache on, the using gets null, which C# allows, and
      // nothing is disposed.
      using (cloudCache ? null : new SdeLoadingManagerPause())
      {
        // The returned values are section boundaries, so n values give n-1 sections. For example,
        // 0, 10, 20, 25 give [0,10], [10,20] and [20,25], each tested by one loop pass starting at
        // i = 1.
        double[] parts = await collisionTest.PrepareTrackPartitionsAsync(partialTrackLength);
        Logger.InfoFormat("Run {0} partial collisions tests, {1:F3}m each", parts.Length, partialTrackLength);
        for (int i = 1; i < parts.Length; i++)
        {
          // On cancellation the method returns before the merged cloud is built, so collisions
          // found in earlier sections are dropped and the lists stay empty.
          if (ct.IsCancellationRequested)
          {
            Logger.WarnFormat("Cancellation Requested after {0}", sw.Elapsed);
            return;
          }

          double localFrom = parts[i - 1];
          double localTo = parts[i];

          Sde.Cloud result = await collisionTest.RunPartialCollisionTestAsync(localFrom, localTo);
          // Null or empty section results are left out, so the merge only receives clouds that
          // hold points. numCollisions sums the points across all sections.
          if (result != null && result.PointCount > 0)
          {
            numCollisions += result.PointCount;
            partialCollisionClouds.Add(result);
            Logger.DebugFormat("[{0:F3}m : {1:F3}m] Found {2} partial collisions after {3}", localFrom, localTo,
              numCollisions, sw.Elapsed);
          }
          else
          {
            Logger.DebugFormat("[{0:F3}m : {1:F3}m] Found no collisions after {2}", localFrom, localTo, sw.Elapsed);
          }
        }
      }

      // When nothing is found, SdeCollisionModel stays null, which keeps the save command
      // disabled.
      if (partialCollisionClouds.Count == 0 || numCollisions == 0)
      {
        Logger.InfoFormat("No collisions at all after {0}", sw.Elapsed);
        return;
      }

      var resultCloud = new Sde.Cloud(partialCollisionClouds)
      {
        Layer = 242
      };

      Logger.InfoFormat("Display {0} collisions after {1}", resultCloud.PointCount, sw.Elapsed);

      Color simpleColor = Colors.Red;
      // tCollisionTest marks the end of the test so the later log can split the total. For
      // example, 8000 ms here and 10000 ms after colorizing log 80.0% test and 20.0% colorization.
      long tCollisionTest = sw.ElapsedMilliseconds;
      {
        // With the palette setting off, every collision point is drawn red. Otherwise each point's
        // colour comes from the palette through the test's colorize callback.
        if (!AppSettings.Default.CollisionColorPaletteEnabled)
        {
          SdeCollisionModel = CreateSimpleCollisionModel(resultCloud, simpleColor);
        }
        else
        {
          SdeCollisionModel = ColorizeCollisionCloud(resultCloud, collisionTest);
          
          double tTotal = sw.ElapsedMilliseconds;
          double fTest = (double) tCollisionTest / tTotal;
          double fPaint = (double) (tTotal - tCollisionTest) / tTotal;
          Logger.InfoFormat("CollisionTest {0:F1}% + {1:F1}% Colorization", fTest * 100, fPaint * 100);
        }
      }

      CollisionTestResultItem[] items = collisionTest.AllCollisionItems;
      CollisionTestResultItem[] clusters = collisionTest.CollisionClusters;

      // Listeners get all items, the clusters and the red colour in one event before the tool's
      // own collections are filled.
      var eventArgs = TrackCollisionsChangedEventArgs.SetSingle("", simpleColor, items, clusters);
      _tool.RaiseTrackCollisionsChanged(eventArgs);

      // Items are added to the existing observable collections rather than replacing them, so
      // anything bound to those instances sees the new entries.
      foreach (var info in items)
      {
        AllCollisions.Add(info);
      }

      foreach (var cluster in clusters)
      {
        CollisionClusters.Add(cluster);
      }
    }

    /// <summary>
    /// Gives every point the one colour and renders with SdeColorModeNone and the current
    /// brightness, contrast, blending and point size settings.
    /// </summary>
    private SdeRenderModel CreateSimpleCollisionModel(Sde.Cloud resultCloud, Color color)
    {
      var resultModel = new Sde.Model(resultCloud);
      resultModel.SetColor(ColorF.FromRgb(color.R, color.G, color.B));

      return new SdeRenderModel(resultModel, 
        AppSettings.Default.RenderingBrightness,
        AppSettings.Default.RenderingContrast,
        AppSettings.Default.RenderingBlendingFactor,
        AppSettings.Default.RenderingScanPointSize, 
        Sde.SdeColorMode.SdeColorModeNone);
    }

    /// <summary>
    /// Builds an inspection from the merged cloud, a colour map from the chosen palette and the
    /// test's ColorizeCallback, then registers it in the project database. The colour map and the
    /// inspection are disposed at the end of their using blocks, so the returned model refers to
    /// the result only by its id.
    /// </summary>
    private SdeRenderModel ColorizeCollisionCloud(Sde.Cloud cloud, CollisionTest collisionTest)
    {
      var type = AppSettings.Default.CollisionColorPalette;
      var palette = ColorPalettes.AvailablePalettes[type].Palette;

      Logger.InfoFormat("Creating Inspection Cloud from {0} points...", cloud.PointCount);
      var swInspection = Stopwatch.StartNew();

      using (var colorMap = ConvertPalette(palette))
      {
        var cb = new Sde.InspectionDelegate(collisionTest.ColorizeCallback);
        using (var inspection = new Sde.Inspection(cloud, colorMap, cb))
        {
          Logger.DebugFormat("Inspection Creation n={0} took {1:F3}s", inspection.PointCount,
            swInspection.Elapsed.TotalSeconds);

          swInspection.Restart();

          // remove inspection cloud from SDE database right before it disposes within AddInspectionCloudId() at scope end
          Database db = GedoScan2Project.Current.Database;
          Sde.InspectionId inspectionId = db.AddInspectionCloudId(inspection);
          var result = new SdeRenderModel(new Sde.Model(inspectionId),
            AppSettings.Default.RenderingBrightness,
            AppSettings.Default.RenderingContrast,
            AppSettings.Default.RenderingBlendingFactor,
            AppSettings.Default.RenderingScanPointSize,
            Sde.SdeColorMode.Standard);

          // Removing the id when the render model is disposed ties the inspection's life in the
          // database to the model. The save command switches this action off to keep the
          // inspection.
          result.SetExtraDisposeAction(
            () => Sde.Database.RemoveId(inspectionId)
          );

          swInspection.Stop();
          Logger.DebugFormat("InspectionID Creation in SDE-DB took {0:F3}s", swInspection.Elapsed.TotalSeconds);

          return result;
        }
      }
    }

    /// <summary>
    /// Produces paletteEnties+1 bounds over [0, depth], with colorRange[0] left at 0 and one colour
    /// per band. For example, depth 0.3 with three colours gives bounds 0, 0.1, 0.2 and 0.3. The
    /// first and last palette colours are also passed as the map's two end colours.
    /// </summary>
    private static Sde.ColorMap ConvertPalette(Color[] palette)
    {
      int paletteEnties = palette.Length;
      // Depth is held at 0.001 or more, so the bounds keep increasing even when the setting is
      // zero or negative.
      double depth = Math.Max(0.001, AppSettings.Default.CollisionColorPaletteDepth);

      var colorRange = new double[paletteEnties + 1];
      var colors = new ColorF[paletteEnties];
      for (int i = 0; i < paletteEnties; i++)
      {
        // Note: SDE Inspection Dist0 is the near plane, Color[0] 
        colorRange[i + 1] = (depth * (i + 1) / paletteEnties);

        Color col = palette[i];
        colors[i] = ColorF.FromRgb(col.R, col.G, col.B);
      }

      ColorF color0 = colors[0];
      ColorF colorInf = colors[paletteEnties - 1];

      return new Sde.ColorMap(colorRange, colors, color0, colorInf);
    }
  }
}
