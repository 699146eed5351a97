/*
 * Turns mouse picks in the 3D view into a screen-space fence and uses it to split each scan's
 * point cloud into points to delete and points to keep. A left click appends a vertex and any
 * other button removes the last one. Every change rebuilds the polygon, swaps in a new rendering
 * object, recomputes HasErrors and raises SettingsChanged. EnumerateCloudsAsync builds one fence
 * filter from the current vertices and camera, splits each source on a worker thread, and yields
 * only non-empty blocks. Activate must run first so the camera is set, and Deactivate clears the
 * fence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using log4net;
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;
using Point2D = Brimeto.Rw.Core.VectorMath.Point2D;
using Point3D = Brimeto.Rw.Core.VectorMath.Point3D;
using Polygon2D = Brimeto.Rw.Core.VectorMath.Geometry.Polygon2D;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Modes;

public sealed class DeleteScanPointsByFence : Brimeto.Rw.Wpf.Core.ViewModels.ViewModelBase, IDeleteScanPointsMode, IOpenGlObject
{
    private static readonly ILog Logger = LogManager.GetLogger("DeleteScanPointsByFence");
    /// <summary>
    /// Always replaced with a new object and never changed in place, so Draw reads one consistent
    /// pair of polygon and triangulation.
    /// </summary>
    private DeleteScanPointsByFenceRenderingObject
        _threadSafeRenderPoly = DeleteScanPointsByFenceRenderingObject.Empty;

    public string DisplayName { get; } = Localizer.Get("DeleteScanPointsTool/DeletePolygon");

    public ObservableCollection<PointUV> FencePoints { get; } = [];

    private bool _invertSelection;

    private Camera? _sdeCamera;

    private bool _hasErrors;

    public bool HasErrors
    {
        get => _hasErrors;
        private set
        {
            if (value == _hasErrors)
            {
                return;
            }

            _hasErrors = value;
            OnPropertyChanged();
        }
    }

    public BSplineTrack? ActiveTrack { get; set; }

    public bool InvertSelection
    {
        get => _invertSelection;
        // Both notifications fire on every set, even when the value is unchanged.
        set
        {
            _invertSelection = value;
            OnPropertyChanged();
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler<EventArgs>? SettingsChanged;

    public async IAsyncEnumerable<DeletionBlock> EnumerateCloudsAsync(
        IEnumerable<DeletionScanDataSource> scanData,
        [EnumeratorCancellation] CancellationToken ct)
    {
        // Built once from the vertices and camera at the start, and disposed when the enumeration
        // finishes or is abandoned.
        using var filter = new FilterByFence(FencePoints, _sdeCamera);
        foreach (var dataSource in scanData)
        {
            var deletionBlock = await PreviewDeletionAsync(dataSource, filter, ct);
            // Cancellation during the split ends the sequence without yielding that block.
            if (ct.IsCancellationRequested)
            {
                yield break;
            }

            if (deletionBlock == null || deletionBlock.IsEmpty)
            {
                continue;
            }

            yield return deletionBlock;
        }
    }

    public void Activate(PointCloud3DViewModel pointCloud3DViewModel)
    {
        // Throws when the view model has no camera, because the filter needs it later.
        _sdeCamera = pointCloud3DViewModel.SdeCamera ?? throw new InvalidOperationException();
        pointCloud3DViewModel.SelectedSdePointChanged += OnSelectedSdePointChanged;
    }

    public void Deactivate(PointCloud3DViewModel pointCloud3DViewModel)
    {
        _sdeCamera = null;
        // The vertices are cleared before UpdatePolygon so the overlay becomes empty and HasErrors
        // is recomputed.
        FencePoints.Clear();
        UpdatePolygon();
        pointCloud3DViewModel.SelectedSdePointChanged -= OnSelectedSdePointChanged;
    }

    public ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
    {
        // Clicks are not consumed here; fence vertices arrive through SelectedSdePointChanged
        // instead.
        return ValueTask.FromResult(true);
    }

    private void OnSelectedSdePointChanged(object? sender, SelectedSdePointChangedEventArgs e)
    {
        var sdePickingResult = e.PickingResult;
        if (sdePickingResult == null)
        {
            return;
        }

        var oldFenceVertexCount = FencePoints.Count;
        // Draw uses an orthographic range of 0 to 1 with Y flipped, so vertices are drawn as
        // fractions of the view with the origin at the top left.
        if (sdePickingResult.MouseButton == MouseButton.Left)
        {
            // Insert new fence vertex
            var newVertex = new PointUV(sdePickingResult.ScreenPoint.X, sdePickingResult.ScreenPoint.Y);
            FencePoints.Add(newVertex);
            UpdatePolygon();
        }
        else
        {
            // Remove last vertex
            if (oldFenceVertexCount <= 0)
            {
                return;
            }

            FencePoints.RemoveAt(oldFenceVertexCount - 1);
            UpdatePolygon();
        }
    }

    private async ValueTask<DeletionBlock?> PreviewDeletionAsync(
        DeletionScanDataSource dataSource,
        FilterByFence filter,
        CancellationToken ct)
    {
        if (ct.IsCancellationRequested)
        {
            return null;
        }

        Logger.InfoFormat("PreviewDeletion for {0}", dataSource);
        var sourceCloud = dataSource.GetOrCreateCloud();
        Cloud? remainingCloud = null;
        // The split runs on the thread pool; the return value is taken as the points the filter
        // selects, and the out parameter as the rest.
        var removedCloud = await Task.Run(
            () => new Cloud(sourceCloud, filter, default(SdePointSource), out remainingCloud, null, 0), ct);

        // When inverted, the two clouds swap roles, so points outside the fence are the ones
        // deleted.
        return InvertSelection
            ? new DeletionBlock(dataSource, remainingCloud, removedCloud)
            : new DeletionBlock(dataSource, removedCloud, remainingCloud);
    }

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        _threadSafeRenderPoly.Draw(gl, cameraOffset);
    }

    private void UpdatePolygon()
    {
        var poly = new Polygon2D(FencePoints.Select(s => new Point2D(s.U, s.V)).ToArray());

        int[] triangulation;
        // A fence that crosses itself or has more than 100 vertices is drawn as an outline only,
        // with an empty triangulation so there is no fill. For example, a 101-vertex fence gets no
        // fill, but it is not flagged unless its type is also wrong.
        if (poly.PolygonType == Polygon2D.Type.Complex || poly.Vertices.Length > 100)
        {
            _threadSafeRenderPoly = new DeleteScanPointsByFenceRenderingObject(poly, []);
        }
        else
        {
            triangulation = poly.Triangulate().ToArray();
            _threadSafeRenderPoly = new DeleteScanPointsByFenceRenderingObject(poly, triangulation);
        }

        var polygonType = poly.PolygonType;
        // Any type other than SimpleConvex or SimpleConcave, such as Complex, sets the error. Vertex
        // count alone never does.
        HasErrors = polygonType is not
            (Polygon2D.Type.SimpleConvex or
            Polygon2D.Type.SimpleConcave);
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Created on first access; CanExecute is re-queried whenever FencePoints.Count changes.
    /// </summary>
    public ICommand ClearPointsCommand => _clearPointsCommand ??= new DelegateCommand(ClearPointsExecute, ClearPointsCanExecute)
        .ListenOn<ObservableCollection<PointUV>, int>(FencePoints, vm => vm.Count);


    private CommandBase? _clearPointsCommand;

    private bool ClearPointsCanExecute(object obj)
    {
        return FencePoints.Count > 0;
    }

    private void ClearPointsExecute(object obj)
    {
        FencePoints.Clear();
        UpdatePolygon();
    }
}

internal sealed class DeleteScanPointsByFenceRenderingObject : IOpenGlObject
{
    private readonly Polygon2D _polygon;
    private readonly int[] _triangulation;

    public DeleteScanPointsByFenceRenderingObject(Polygon2D polygon, int[] triangulation)
    {
        _polygon = polygon ?? throw new ArgumentNullException(nameof(polygon));
        _triangulation = triangulation ?? [];
    }

    /// <summary>
    /// Returns a new instance on each call, and its Draw returns at once because it has no
    /// vertices.
    /// </summary>
    public static DeleteScanPointsByFenceRenderingObject Empty => new(new Polygon2D([]), []);

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        var poly = _polygon;
        var tri = _triangulation;
        var vertices = poly.Vertices;
        if (vertices.Length == 0)
        {
            return;
        }

        // The projection is replaced with a 0 to 1 orthographic view. Both matrices are pushed
        // here and popped at the end.
        gl.LineWidth(3);
        gl.MatrixMode(MatrixMode.Projection);
        gl.PushMatrix();
        gl.LoadIdentity();
        gl.Ortho2D(0, 1, 1, 0);

        gl.MatrixMode(MatrixMode.Modelview);
        gl.PushMatrix();
        gl.LoadIdentity();

        gl.Color((byte)251, (byte)173, (byte)38);

        // Draw polygon
        var last = vertices[^1];
        var x1 = last.X;
        var y1 = last.Y;

        // -- Draw the last corner point as an opaque square
        const double wPix = 3.0;
        const double fPix = 3.0;
        var rpcp = gl.RenderContextProvider;
        // Converts 3 pixels into normalized units for each axis. For example, a 600-pixel-wide
        // view gives w = 0.005, so the square is 6 pixels wide and centred on the vertex.
        var w = wPix / rpcp.Width;
        var f = fPix / rpcp.Height;
        gl.PolygonMode(FaceMode.FrontAndBack, SharpGL.Enumerations.PolygonMode.Filled);
        gl.Begin(BeginMode.TriangleFan);
        gl.Vertex(x1 - w, y1 - f);
        gl.Vertex(x1 - w, y1 + f);
        gl.Vertex(x1 + w, y1 + f);
        gl.Vertex(x1 + w, y1 - f);
        gl.End();

        // Draw the open outline
        gl.Begin(BeginMode.LineStrip);
        foreach (var v in vertices)
        {
            gl.Vertex(v.X, v.Y);
        }

        gl.End();

        gl.Color((byte)251, (byte)173, (byte)38, (byte)150);
        gl.Begin(BeginMode.Lines);
        {
            gl.Vertex(x1, y1);
            gl.Vertex(vertices[0].X, vertices[0].Y);
        }
        gl.End();

        if (tri == null)
        {
            return;
        }

        gl.Color((byte)33, (byte)124, (byte)187, (byte)150);
        // Each group of three indices names one triangle of the vertex array. An empty
        // triangulation draws no fill.
        gl.Begin(BeginMode.Triangles);
        {
            foreach (var i in tri)
            {
                var v = vertices[i];
                gl.Vertex(v.X, v.Y);
            }
        }
        gl.End();

        gl.MatrixMode(MatrixMode.Projection);
        gl.PopMatrix();

        gl.MatrixMode(MatrixMode.Modelview);
        gl.PopMatrix();
    }
}
