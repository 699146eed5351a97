/*
 * Drives a secondary 3D tool window that follows the active analysis's primary track and forwards
 * picked scan points, with their track measurement, to other registered tools. Activation raises
 * VisibilityChanging, makes the camera follow the primary track and centres it on the current
 * local chainage. When the point cloud view reports a pick, the handler projects it onto the
 * followed track using the gradient and cant settings. It then passes the pick and measurement to
 * each registered tool that is visible. These measurement settings are read from and written to
 * AppSettings.Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.Exceptions;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Camera;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Helper3DViews
{
  public class HelperTool3DViewModel : AvalonToolBase, IAnalysisAvalonTool
  {
    private const string HelperTool3DContentId = "HelperTool3D";
    private string _windowTitle;
    private ILinkedTrack _activeTrack;
    
    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public event EventHandler VisibilityChanging = (a, b) => { };

    /// <summary>
    /// Tools receive picks in registration order; AddRange keeps duplicates, so a tool registered
    /// twice receives each pick twice.
    /// </summary>
    private readonly List<IAnalysisAvalonTool> _registeredScanPointClickTools = [];
    
    public HelperTool3DViewModel()
      : base(HelperTool3DContentId)
    {
      // Shading, scroll step and section depth are read once from application settings at
      // construction.
      PointCloud3DViewModel = new PointCloud3DViewModel
      {
        ShadingMode = AppSettings.Default.RenderingAmbientShading ? SdeShadingMode.AmbientOcclusion : SdeShadingMode.None,
        CameraScrollStepSize = AppSettings.Default.MouseCameraScrollStepSize,
        SectionViewHalfDepth = AppSettings.Default.SectionViewHalfDepth
      };

      WindowTitle = Localizer.Get("HelperWindow3D/DefaultTitle");
      PointCloud3DViewModel.SelectedSdePointChanged += OnSelectedSdePointChanged;
    }

    public void RegisterScanPointClickTools(params IAnalysisAvalonTool[] tools)
    {
      _registeredScanPointClickTools.AddRange(tools);
    }

    #region IAnalysisAvalonTool implementation

    public IAnalysis3D ActiveAnalysis { get; set; }

    /// <summary>
    /// activeAnalysis is dereferenced, so it must not be null; the track change is awaited before
    /// centring on trackInfo's local chainage.
    /// </summary>
    public async ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
    {
      VisibilityChanging(this, EventArgs.Empty);
      await OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
      await OnPrimaryTrackPositionChangedAsync(null, trackInfo);
    }

    public ValueTask OnToolDeactivatedAsync()
    {
      VisibilityChanging(this, EventArgs.Empty);

      return ValueTask.CompletedTask;
    }

    public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
    {
      // Stored even when null or when the track cannot be loaded; its Name labels later
      // measurements.
      _activeTrack = primaryLink;

      // Waits up to five seconds for the track; when none comes back, the camera and projection
      // mode are left unchanged.
      var track = primaryLink == null
        ? null
        : await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));

      if (track != null)
      {
        PointCloud3DViewModel.EnableTrackCamera(track);
        PointCloud3DViewModel.CameraProjectionMode = CameraProjectionMode.Perspective;
      }
    }

    public ValueTask OnPrimaryTrackPositionChangedAsync(object sender, ITrackInfo trackInfo)
    {
      // A null trackInfo leaves the camera where it is.
      if (trackInfo != null)
      {
        PointCloud3DViewModel.CenterOnLocalChainage(trackInfo.LocalStation);
      }

      return ValueTask.CompletedTask;
    }

    #endregion IAnalysisAvalonTool implementation

    #region props

    public string WindowTitle
    {
      get { return _windowTitle; }
      set
      {
        if (_windowTitle != value)
        {
          _windowTitle = value;
          OnPropertyChanged(nameof(WindowTitle));
        }
      }
    }

    /// <summary>
    /// Reads and writes AppSettings.Default directly, so the value is shared with every other user
    /// of that setting.
    /// </summary>
    public bool PerpendicularToGradient
    {
      get { return AppSettings.Default.PerpendicularToGradient; }
      set
      {
        if (AppSettings.Default.PerpendicularToGradient != value)
        {
          AppSettings.Default.PerpendicularToGradient = value;
          OnPropertyChanged(nameof(PerpendicularToGradient));
        }
      }
    }

    public bool PerpendicularToCant
    {
      get { return AppSettings.Default.PerpendicularToCant; }
      set
      {
        if (AppSettings.Default.PerpendicularToCant != value)
        {
          AppSettings.Default.PerpendicularToCant = value;
          OnPropertyChanged(nameof(PerpendicularToCant));
        }
      }
    }

    public PointCloud3DViewModel PointCloud3DViewModel { get; }

    #endregion

    #region SDE format section rendering

    /// <summary>
    /// async void event handler: nothing awaits it, so every exception, including those thrown by
    /// the tools, is caught here and shown in an exception dialog together with the log files.
    /// </summary>
    private async void OnSelectedSdePointChanged(object sender, SelectedSdePointChangedEventArgs args)
    {
      try
      {
        // A null pick is ignored and no tool is called.
        if (args.PickingResult == null)
        {
          return;
        }

        PickingResultViewModel pickingResult = new PickingResultViewModel(args.PickingResult);

        var track = this.PointCloud3DViewModel.TrackToFollow;
        MeasurementViewModel measurement;
        // With no followed track, or a failed projection, the measurement is null but the pick is
        // still passed on.
        if (track != null && track.TryProject(true, pickingResult.Point, PerpendicularToGradient, out var trackProjectionResult))
        {
          // Empty name when no primary track is set.
          var trackName = _activeTrack?.Name ?? string.Empty;
          measurement = new MeasurementViewModel(trackName, trackProjectionResult, PerpendicularToGradient, PerpendicularToCant, track);
        }
        else
        {
          measurement = null;
        }

        // Tools are awaited one after another; if one throws, the remaining tools do not receive
        // this pick.
        foreach (var tool in _registeredScanPointClickTools.Where(w => w.IsVisible))
        {
          await tool.OnScanPointClickAsync(pickingResult, measurement);
        }
      }
      catch (Exception exception)
      {
        ExceptionDialog.ShowDialog(exception, "support@company.example", Appdata.EnumerateLogFiles(true, false));
      }
    }

    #endregion SDE format section rendering
  }
}
