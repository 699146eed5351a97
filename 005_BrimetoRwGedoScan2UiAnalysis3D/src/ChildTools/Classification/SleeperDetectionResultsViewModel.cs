/*
 * Keeps the latest sleeper detection as three parallel arrays with one entry per sleeper: centers,
 * half-width direction vectors, and registered points carrying an id, a code, a timestamp and an
 * optional track measurement. Set replaces all three from grouped detections, and Clear empties
 * them. Draw renders each nearby sleeper as a line across its center, placed relative to the
 * camera. HasData and SleeperPoints follow the points array.
 */
using System.Windows;
using SharpGL;
using SharpGL.Enumerations;
using SharpGL.SceneGraph;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.eCognition.Rail;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification;

public sealed class SleeperDetectionResultsViewModel : ViewModelBase, IOpenGlObject
{
    private readonly ClassificationTool _tool;
    /// <summary>
    /// Shares length and index with _sleeperVectors and _points; Draw renders nothing when centers
    /// and vectors differ in length.
    /// </summary>
    private Point3D[] _sleeperCenters;
    private Vector3D[] _sleeperVectors;
    private RegisteredPointData[] _points;

    public SleeperDetectionResultsViewModel(ClassificationTool tool)
    {
        _tool = tool;
        _sleeperCenters = Array.Empty<Point3D>();
        _sleeperVectors = Array.Empty<Vector3D>();
        _points = Array.Empty<RegisteredPointData>();
    }

    // only cares about association of sleeper with some track in general so picks the primary one
    // (only available track in this application so every case
    // this might change where there are multiple tracks in one analysis, track could then be made a column in data grid
    // and it becomes used)
    internal ILinkedTrack? PrimaryTrack => _tool.ActiveAnalysis?.PrimaryTrack;

    public IReadOnlyList<RegisteredPointData> SleeperPoints => _points;

    public bool HasData => _points.Length != 0;

    public RailClassificationSleeperGroup[] SleeperGroups { get; private set; }

    public void Set(IDictionary<RailClassificationSleeperGroup, ILinkedTrack?> sleeperGroups, string code)
    {
        ArgumentNullException.ThrowIfNull(sleeperGroups);

        var now = DateTime.Now;
        // Summing the counts first sizes the arrays exactly and lets one running index k fill all
        // three across every group.
        var totalCount = sleeperGroups.Sum(s => s.Key.SleeperItems.Count);
        var centersBuf = new Point3D[totalCount];
        var vectors = new Vector3D[totalCount];
        var points = new RegisteredPointData[totalCount];
        var k = 0;
        foreach (var (clazz, active) in sleeperGroups)
        {
            var activeName = active?.Name;
            foreach (var sleeper in clazz.SleeperItems.Select(s => s.CenterProjection))
            {
                var center = sleeper.OriginalPoint;
                centersBuf[k] = center;
                // The vector reaches half the gauge each way. With a gauge of 1.435 it has length
                // 0.7175, so the drawn line spans the full gauge centred on the sleeper.
                vectors[k] = sleeper.DirectionRight.ScaleToLength(sleeper.Gauge / 2);
                // Ids run across groups, not per group: groups of 2 and 3 sleepers yield s100 to
                // s104.
                var id = $"s{100 + k}";
                // Sleepers whose group has no track get no measurement. All points from one call
                // share the same code and timestamp.
                RegisteredMeasurement? measurement = activeName is null
                    ? null
                    : new(activeName, MeasurementReferencePoint.Edge, sleeper, true);
                points[k] = new(id, code, center, measurement, now);
                k += 1;
            }
        }

        // The new arrays are fully built before any field is replaced.
        _sleeperCenters = centersBuf;
        _sleeperVectors = vectors;
        _points = points;
        SleeperGroups = sleeperGroups.Keys.ToArray();

        OnPropertyChanged(nameof(SleeperPoints));
        OnPropertyChanged(nameof(HasData));
        OnPropertyChanged(nameof(SleeperGroups));
    }

    public void Clear()
    {
        _sleeperCenters = Array.Empty<Point3D>();
        _sleeperVectors = Array.Empty<Vector3D>();
        _points = Array.Empty<RegisteredPointData>();
        SleeperGroups = Array.Empty<RailClassificationSleeperGroup>();

        OnPropertyChanged(nameof(SleeperPoints));
        OnPropertyChanged(nameof(HasData));
        OnPropertyChanged(nameof(SleeperGroups));
    }

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        // The fields are read into locals once, so the checks and the loop work on the same arrays
        // throughout.
        var centers = _sleeperCenters;
        var vectors = _sleeperVectors;
        const double maxOffsetRadius = 100d;
        const double maxOffsetRadiusSquared = maxOffsetRadius * maxOffsetRadius;

        if (gl is null || centers is null || vectors is null)
        {
            return;
        }

        if (centers.Length == 0 || centers.Length != vectors.Length)
        {
            return;
        }

        gl.LineWidth(1f);
        gl.Color((byte)0, (byte)191, (byte)255);
        gl.Begin(BeginMode.Lines);

        for (var i = 0; i < centers.Length; i++)
        {
            var center = centers[i];
            // Positions are taken relative to the camera offset, and only sleepers within 100
            // units are drawn. For example, a center 30, 40, 0 away has squared length 2500 and is
            // drawn, while one 120 away is skipped.
            var toCenter = new Vector3D(cameraOffset, center);
            var squaredLength = toCenter.SquaredLength();

            if (squaredLength > maxOffsetRadiusSquared) continue;

            var direction = vectors[i];
            // The two vertices sit at the center plus and minus the half-gauge vector.
            var p = toCenter + direction;
            var n = toCenter - direction;

            gl.Vertex(p.X, p.Y, p.Z);
            gl.Vertex(n.X, n.Y, n.Z);
        }

        gl.End();
    }
}
