/*
 * Lets the user place a box on the current track, move and resize it, undo and redo those changes,
 * and cut the points inside it out of the loaded clouds. The box is built from the chainage and
 * sizes in FieldValues and replaced through the Box property, which rewires its size and position
 * events. Every regeneration, move and resize pushes a snapshot into _boxStates, and revert or
 * forward swap a snapshot back in. Save and export both cut on a worker thread, hand the model to
 * the UI thread, wait for rendering, and then add the cloud to the project database. The tool must
 * be activated, which registers it with the point cloud view, before it draws or takes clicks.
 */
using SharpGL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Brimeto.Bellerio.GedoScanOfficeTool;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CuttingTool.NameSelection;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints;
using Brimeto.Rw.TGL;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CuttingTool;

public class CuttingTool : AvalonToolBase, IAnalysisAvalonTool, IAvalonTool, IAvalonDocument, IInteractiveOpenGlObject, IOpenGlObject
{
    private const string AvalonContentId = "CuttingTool";
    private readonly PointCloud3DViewModel _pointCloud;

    /// <summary>
    /// The live box; always replace it through Box so that its event handlers move with it.
    /// </summary>
    private ResizableBox _box;
    /// <summary>
    /// Undo and redo history of box snapshots; it drives the can-execute state of the revert and
    /// forward commands.
    /// </summary>
    private readonly BoxStateManager _boxStates;
    private CommandBase _selectOriginCommand;
    /// <summary>
    /// While true, the next left click on a scan point moves the box there, and a right click
    /// cancels.
    /// </summary>
    private bool _selectOrigin;
    private bool _isBusy;
    private AsyncCommandBase _saveCommand;
    private SdeRenderModel _cutoutModel;
    private Color _cloudColor;
    private bool _perpendicularToCant;
    private CommandBase _updateBoxCommand;
    private Brimeto.Rw.Core.Track.BSplineTrack _currentTrack;
    private AsyncCommandBase _exportCommand;
    private CommandBase _revertBoxCommand;
    private CommandBase _forwardBoxCommand;

    
    /// <summary>
    /// The default cut colour is pure blue, and the tool watches its own property changes so that a
    /// change of IsSelected ends origin selection.
    /// </summary>
    public CuttingTool(PointCloud3DViewModel pointCloud3D)
        : base(AvalonContentId)
    {
        _pointCloud = pointCloud3D;
        _selectOrigin = false;
        CloudColor = Color.FromRgb(0, 0, 255);
        _boxStates = new BoxStateManager();
        FieldValues = new CuttingToolFieldValuesVm();
        PropertyChanged += OnIsSelectedPropertyChanged;
    }

    public IAnalysis3D ActiveAnalysis { get; set; }

    /// <summary>
    /// The order matters: setting the track resets the chainage to the track's begin station,
    /// UpdateBox then builds the box there, and FocusCamera needs both box and track before the
    /// tool registers with the view.
    /// </summary>
    public async ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis,
        Brimeto.Rw.Core.Track.ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
    {
        await OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
        UpdateBox(keepChainage: false);
        FocusCamera();

        _pointCloud.Add(this);
    }

    /// <summary>
    /// Clearing Box unsubscribes its events, and resetting the history makes the next activation
    /// start without old undo states.
    /// </summary>
    public ValueTask OnToolDeactivatedAsync()
    {
        _pointCloud.Remove(this);
        Box = null;
        _boxStates.Reset();
        SelectOrigin = false;
        return ValueTask.CompletedTask;
    }

    public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
    {
        if (primaryLink != null)
        {
            // Waits at most five seconds for the linked track to load.
            CurrentTrack = await primaryLink.GetTrackAsync(TimeSpan.FromSeconds(5));
        }
        else
        {
            CurrentTrack = null;
        }
    }

    
    /// <summary>
    /// Returns true when the click was consumed; with no box or no pick, selection mode ends and
    /// the click is passed on, while a measurement's station is copied into the chainage field in
    /// every mode.
    /// </summary>
    public ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult,
        MeasurementViewModel measurement)
    {
        if (Box == null || pickingResult == null)
        {
            SelectOrigin = false;
            return ValueTask.FromResult(false);
        }

        if (measurement != null)
        {
            FieldValues.Chainage = measurement.GlobalStation;
        }

        if (SelectOrigin)
        {
            // A right click leaves selection mode but still counts as handled.
            if (pickingResult.MouseButton == MouseButton.Right)
            {
                SelectOrigin = false;
                return ValueTask.FromResult(true);
            }

            // Centre of the box's base face: LowerLeft (0,0,0) with Axis1 (4,0,0) and Axis2
            // (0,4,0) gives (2,2,0), so moving by the vector to the picked point puts that centre
            // on the pick.
            var pos_now = Box.LowerLeft + 0.5 * (Box.Axis1 + Box.Axis2);


            Box.Move(new Brimeto.Rw.Core.VectorMath.Vector3D(pos_now, pickingResult.Point));

            // Rebuilds the box aligned to the track at the projection of its new corner, so a
            // click off the track axis still yields a track-oriented box.
            UpdateBox(keepChainage: true);
            return ValueTask.FromResult(true);
        }

        return ValueTask.FromResult(false);
    }
    
    
    public SdeRenderModel CutoutModel
    {
        get => _cutoutModel;
        set
        {
            if (_cutoutModel == null || !_cutoutModel.Equals(value))
            {
                _cutoutModel = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Unhooks the old box before the swap so that it can no longer feed the history, and hands the
    /// new box to FieldValues so the size fields follow it.
    /// </summary>
    protected ResizableBox Box
    {
        get => _box;
        set
        {
            if (_box != null)
            {
                _box.SizeChanged -= OnBoxSizeChanged;
                _box.PositionChanged -= OnBoxPositionChanged;
            }

            _box = value;
            FieldValues?.UpdateBox(value);

            if (value != null)
            {
                value.SizeChanged += OnBoxSizeChanged;
                value.PositionChanged += OnBoxPositionChanged;
            }
        }
    }

    /// <summary>
    /// Assigning a different non-null track resets the chainage field to that track's begin
    /// station.
    /// </summary>
    public Brimeto.Rw.Core.Track.BSplineTrack CurrentTrack
    {
        get => _currentTrack;
        private set
        {
            if (_currentTrack == value)
            {
                return;
            }

            _currentTrack = value;
            if (value != null)
            {
                FieldValues.Chainage = value.BeginStation;
            }

            OnPropertyChanged();
        }
    }

    public CuttingToolFieldValuesVm FieldValues { get; }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy != value)
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }
    }

    public Color CloudColor
    {
        get => _cloudColor;
        set
        {
            if (_cloudColor != value)
            {
                _cloudColor = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// A change rebuilds the box in place with the new orientation, which also adds a history
    /// entry.
    /// </summary>
    public bool PerpendicularToCant
    {
        get => _perpendicularToCant;
        set
        {
            if (_perpendicularToCant != value)
            {
                _perpendicularToCant = value;
                OnPropertyChanged();
                UpdateBox(keepChainage: true);
            }
        }
    }

    /// <summary>
    /// Corner coordinates of the box, reported as 0 while no box exists.
    /// </summary>
    public double CoordinatesX => Box?.LowerLeft.X ?? 0;

    public double CoordinatesY => Box?.LowerLeft.Y ?? 0;

    public double CoordinatesZ => Box?.LowerLeft.Z ?? 0;

    public bool Selected
    {
        get => Box?.Selected ?? false;
        set
        {
            if (Box != null)
            {
                Box.Selected = value;
            }
        }
    }

    public bool Draging
    {
        get => Box?.Draging ?? false;
        set
        {
            if (Box != null)
            {
                Box.Draging = value;
            }
        }
    }

    public bool SelectOrigin
    {
        get => _selectOrigin;
        set
        {
            if (_selectOrigin != value)
            {
                _selectOrigin = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// With no box, w stays 0 and the ray misses.
    /// </summary>
    public bool RayTest(Brimeto.Rw.Core.VectorMath.Point3D origin, Brimeto.Rw.Core.VectorMath.Vector3D ray,
        out double w)
    {
        w = 0;
        return Box?.RayTest(origin, ray, out w) ?? false;
    }

    public void Drag(OpenGL gl, Point screenPosition, Brimeto.Rw.Core.VectorMath.Point3D cameraOffset)
    {
        Box?.Drag(gl, screenPosition, cameraOffset);
    }

    public void Move(Brimeto.Rw.Core.VectorMath.Vector3D movement)
    {
        Box?.Move(movement);
    }

    /// <summary>
    /// Unlike the other members, this one needs a box to be present.
    /// </summary>
    public Brimeto.Rw.Core.VectorMath.Point3D GetPosition()
    {
        return Box.GetPosition();
    }

    public void Draw(OpenGL gl, Brimeto.Rw.Core.VectorMath.Point3D cameraOffset)
    {
        if (Box == null || gl == null) return;
        Box.Draw(gl, cameraOffset);
    }

    public CommandBase SelectOriginCommand =>
        _selectOriginCommand ?? (_selectOriginCommand = new DelegateCommand(SelectOriginExecute));

    private void SelectOriginExecute(object parameter)
    {
        SelectOrigin = true;
    }

    public AsyncCommandBase SaveCommand => _saveCommand ?? (_saveCommand = new DelegateAsyncCommand(SaveExecuteAsync));

    /// <summary>
    /// Asks for a name first, and a cancelled dialog returns before the busy flag is set. The cut
    /// model is assigned on the dispatcher because bound UI reads CutoutModel, and the previous
    /// model's SdeModel is disposed there. After the database insert, the cloud node is added under
    /// the dialog name and the project is saved.
    /// </summary>
    private async Task SaveExecuteAsync(object parameter, CancellationToken cancel)
    {
        if (ActiveAnalysis == null) return;
        var dialog = new SelectNameDialog();
        var dialogVm = new SelectNameDialogViewModel(ActiveAnalysis);
        dialog.DataContext = dialogVm;

        var res = dialog.ShowDialog();
        if (!res.GetValueOrDefault()) return;

        IsBusy = true;
        try
        {
            await Task.Run(() =>
            {
                var model = CutCloud();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CutoutModel?.SdeModel.Dispose();
                    CutoutModel = model;
                });
            }, cancel);

            var cloud = CutoutModel.SdeModel.ToCloud();

            // Wait until all 3D render tasks are finished to be able to save cloud back to database.
            await _pointCloud.WaitForOpenGlRenderingThreadsAsync(1000);

            var project = GedoScan2Project.Current;
            var cloudId = project.Database.AddCloudId(cloud);
            // Falls back to "undefined" when the analysis has no primary track.
            var primaryTrackName = (ActiveAnalysis.LinkedTracks.FirstOrDefault(t => t.IsPrimaryTrack)?.Name) ?? "undefined";
            ActiveAnalysis.AddCloudNode(cloudId, dialogVm.Name, IO.Project.Analysis.Analysis3DCloudSource.UserExtracted, CloudColor, primaryTrackName);
            project.Save();

            _pointCloud.Remove(CutoutModel);
            CutoutModel = null;
        }
        finally
        {
            IsBusy = false;
        }
    }

    public AsyncCommandBase ExportCommand =>
        _exportCommand ?? (_exportCommand = new DelegateAsyncCommand(ExportExecuteAsync));

    /// <summary>
    /// Adds the cut cloud to the database only to get an id and point count for the export
    /// container, and removes that id and releases the cut model once the export has run.
    /// </summary>
    private async Task ExportExecuteAsync(object parameter, CancellationToken cancel)
    {
        IsBusy = true;
        try
        {
            await Task.Run(() =>
            {
                var model = CutCloud();
                Application.Current.Dispatcher.Invoke(() => CutoutModel = model);
            }, cancel);

            var cloud = CutoutModel.SdeModel.ToCloud();

            // Wait until all 3D render tasks are finished to be able to save cloud back to database.
            await _pointCloud.WaitForOpenGlRenderingThreadsAsync(1000);

            var cloudId = GedoScan2Project.Current.Database.AddCloudId(cloud);
            var container = new CloudExportContainer(ActiveAnalysis.Header, ActiveAnalysis,
                Localizer.Get("CuttingTool/Extracted"), cloudId.Id, cloudId.PointCount);

            ScanExporter.Export(new[] { container });

            Database.RemoveId(cloudId);

            CutoutModel.SdeModel.Dispose();
            CutoutModel = null;
        }
        finally
        {
            IsBusy = false;
        }
    }

    public CommandBase UpdateBoxCommand
    {
        get { return _updateBoxCommand ?? (_updateBoxCommand = new DelegateCommand(UpdateBoxExecute)); }
    }

    /// <summary>
    /// Rebuilds the box at the chainage typed in the fields rather than at the box's current place,
    /// then frames it.
    /// </summary>
    private void UpdateBoxExecute(object parameter)
    {
        UpdateBox(keepChainage: false);
        FocusCamera();
    }

    public CommandBase RevertBoxCommand
    {
        get
        {
            return _revertBoxCommand ??
                   (_revertBoxCommand = new DelegateCommand(RevertBoxExecute, RevertBoxCanExecute)
                       .ListenOn(_boxStates, vm => vm.CanRevert));
        }
    }

    
    private bool RevertBoxCanExecute(object parameter)
    {
        return _boxStates.CanRevert;
    }

    /// <summary>
    /// Revert gives the previous snapshot. Axis3 × Z is zero for a vertical height axis, so the
    /// 0.0001 tolerance tells a cant-tilted box from a vertical one: Axis3 (0,0.2,3.99) gives a
    /// length of 0.2 and so true, while (0,0,4) gives 0 and so false.
    /// </summary>
    private void RevertBoxExecute(object parameter)
    {
        Box = _boxStates.Revert();
        var box3 = Box.Axis3;

        // Fix for problems with not exactly vertical box.
        box3 = box3.CrossProduct(Brimeto.Rw.Core.VectorMath.Vector3D.ZAxis);
        PerpendicularToCant = box3.Length() > 0.0001;
    }

    public CommandBase ForwardBoxCommand
    {
        get
        {
            return _forwardBoxCommand ??
                   (_forwardBoxCommand = new DelegateCommand(ForwardBoxExecute, ForwardBoxCanExecute)
                       .ListenOn(_boxStates, vm => vm.CanForward));
        }
    }

    private bool ForwardBoxCanExecute(object parameter)
    {
        return _boxStates.CanForward;
    }

    /// <summary>
    /// Same orientation test as revert, applied to the next snapshot.
    /// </summary>
    private void ForwardBoxExecute(object parameter)
    {
        Box = _boxStates.Forward();
        var box3 = Box.Axis3;

        // Fix for problems with not exactly vertical box.
        box3 = box3.CrossProduct(Brimeto.Rw.Core.VectorMath.Vector3D.ZAxis);
        PerpendicularToCant = box3.Length() > 0.0001;
    }

    /// <summary>
    /// Selecting or deselecting the tool always ends origin selection.
    /// </summary>
    private void OnIsSelectedPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IsSelected))
        {
            SelectOrigin = false;
        }
    }

    /// <summary>
    /// Each size event refreshes the fields and records a snapshot, so a drag adds one state per
    /// event.
    /// </summary>
    private void OnBoxSizeChanged(object sender, EventArgs e)
    {
        FieldValues.UpdateBoxSize();
        _boxStates.Add(Box);
    }

    /// <summary>
    /// Position events only notify the coordinate properties and record a snapshot.
    /// </summary>
    private void OnBoxPositionChanged(object sender, EventArgs e)
    {
        OnPropertyChanged(nameof(CoordinatesX));
        OnPropertyChanged(nameof(CoordinatesY));
        OnPropertyChanged(nameof(CoordinatesZ));

        _boxStates.Add(Box);
    }

    /// <summary>
    /// Records the result even when GenerateBox returns the current box unchanged.
    /// </summary>
    private void UpdateBox(bool keepChainage)
    {
        var box = GenerateBox(keepChainage);
        Box = box;
        _boxStates.Add(box);
    }

    /// <summary>
    /// With no track, or a chainage outside it, the current box is kept, or else a 4 by 4 by 4
    /// axis-aligned box is created at the origin. Otherwise the track is evaluated at the chainage.
    /// An existing box keeps its size and, when its corner projects onto the track, its lateral and
    /// height offset from the inner edge of the left rail. With keepChainage, the box also takes
    /// that projected position instead of the chainage.
    /// </summary>
    private ResizableBox GenerateBox(bool keepChainage)
    {
        double width = 4;
        double height = 4;
        double length = 4;
        var track = CurrentTrack;
        var chainage = FieldValues.Chainage;

        if (track == null || !track.Contains(chainage))
        {
            if (Box != null)
            {
                return Box;
            }
            else
            {
                return new ResizableBox(new Brimeto.Rw.Core.VectorMath.Point3D(0, 0, 0),
                    width * Brimeto.Rw.Core.VectorMath.Vector3D.XAxis, height * Brimeto.Rw.Core.VectorMath.Vector3D.YAxis,
                    length * Brimeto.Rw.Core.VectorMath.Vector3D.ZAxis, 0.03);
            }
        }

        var tInfo = track.EvaluateAtGlobalStation(chainage);
        var offset = new Brimeto.Rw.Core.Track.CoordinateOffset(0, 0);

        if (Box != null)
        {
            width = Box.Width;
            height = Box.Height;
            length = Box.Length;

            if (track.TryProject(indirectCalculation: true, Box.LowerLeft, true, out var tInfoOrig))
            {
                offset = tInfoOrig.MeasureOffset(tInfoOrig.LeftRailAtInnerEdge, true, PerpendicularToCant);

                if (keepChainage)
                {
                    tInfo = tInfoOrig;
                }
            }
        }

        // Perpendicular to cant uses the track's own right and up axes, which tilt with cant;
        // otherwise right is the horizontal -Z × forward, so forward (1,0,0) gives right (0,-1,0),
        // and height runs along Z.
        if (PerpendicularToCant)
        {
            return new ResizableBox(
                tInfo.LeftRailAtInnerEdge + offset.Lateral * tInfo.DirectionRight +
                offset.Height * tInfo.DirectionUpwards,
                length * tInfo.DirectionForward, width * tInfo.DirectionRight, height * tInfo.DirectionUpwards, 0.03);
        }
        else
        {
            var dirRight = Brimeto.Rw.Core.VectorMath.Vector3D.CrossProduct(-Brimeto.Rw.Core.VectorMath.Vector3D.ZAxis, tInfo.DirectionForward);
            return new ResizableBox(tInfo.LeftRailAtInnerEdge + offset.Lateral * dirRight +
                                    offset.Height * Brimeto.Rw.Core.VectorMath.Vector3D.ZAxis,
                length * tInfo.DirectionForward, width * dirRight, height * Brimeto.Rw.Core.VectorMath.Vector3D.ZAxis, 0.03);
        }
    }

    /// <summary>
    /// Prefers the station where the box corner projects onto the track, then the chainage field,
    /// and does nothing if neither is on the track.
    /// </summary>
    private void FocusCamera()
    {
        if (Box == null || CurrentTrack == null)
        {
            return;
        }

        if (CurrentTrack.TryProject(indirectCalculation: true, Box.LowerLeft, true, out var tInfoOrig))
        {
            _pointCloud.CenterOnLocalChainageWithTarget(tInfoOrig);
        }
        else
        {
            if (CurrentTrack.TryEvaluateAtGlobalStation(FieldValues.Chainage, out var tInfo))
            {
                _pointCloud.CenterOnLocalChainage(tInfo.LocalStation);
            }
        }
    }

    /// <summary>
    /// Runs on a worker thread and reads Box once, so all four filter vectors come from one box.
    /// All loaded point sets are merged and split into inside and remaining points, and the
    /// remainder is disposed at once. The filter and merged cloud are released when the method
    /// exits, and the caller owns the returned model.
    /// </summary>
    private SdeRenderModel CutCloud()
    {
        var box = Box;
        using var boxFilter = new FilterByBox(box.LowerLeft.ToSde(), box.Axis1.ToSde(), box.Axis2.ToSde(),
            box.Axis3.ToSde());
        using var cloud = new Cloud(_pointCloud.PointCloudModels.Select(s => s.SdePointSet).ToArray());
        var newCloud = new Cloud(cloud, boxFilter, default(SdePointSource), out var remainingCloud);
        remainingCloud.Dispose();
        var newModel = new Model(newCloud);
        newModel.SetColor(Brimeto.Sde.Ext.Color.FromRgb(CloudColor.R, CloudColor.G, CloudColor.B));

        return new SdeRenderModel(newModel,
            AppSettings.Default.RenderingBrightness,
            AppSettings.Default.RenderingContrast,
            AppSettings.Default.RenderingBlendingFactor,
            AppSettings.Default.RenderingScanPointSize,
            SdeColorMode.Standard);
    }
}
