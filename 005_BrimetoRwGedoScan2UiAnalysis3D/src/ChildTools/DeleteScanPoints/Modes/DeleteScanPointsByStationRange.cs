/*
 * Builds a chain of oriented boxes along a B-spline track between the selected internal start and
 * end stations, bounded sideways by BoundsL/BoundsR and vertically by BoundsB/BoundsT, and uses
 * them to split scan clouds into removed and kept points. Any change to the station range or the
 * bounds regenerates the whole box array and raises SettingsChanged so that a listener can
 * recompute the preview. EnumerateCloudsAsync walks the data sources one at a time: each cloud is
 * intersected with the relevant boxes, and that intersection is subtracted from the source to form
 * a DeletionBlock. The roles of the two clouds are swapped when InvertSelection is set. Draw
 * renders the same box array as a tube with two end caps. The preview and the drawing both read
 * _boxes into a local first, so a null array means nothing to delete or draw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using log4net;
using SharpGL;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;
using PolygonMode = SharpGL.Enumerations.PolygonMode;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Modes
{
    /// <summary>
    /// The parameterless constructor attaches to the shared station range model; the other builds
    /// an independent model from explicit values and rejects invalid bounds.
    /// </summary>
    [SuppressMessage("ReSharper", "AsyncStatementMaterialization")]
    public sealed class DeleteScanPointsByStationRange : ValidatableViewModelBase<DeleteScanPointsByStationRange>, IDeleteScanPointsMode, IOpenGlObject
    {
            private static readonly ILog Logger = LogManager.GetLogger(nameof(DeleteScanPointsByStationRange));
        /// <summary>
        /// Chooses the forward axis of every box: DefaultSymmetric uses the chord between the two
        /// track centres, ExactPlaneCutForward uses the forward direction at the segment start, and
        /// ExactPlaneCutBackward uses the forward direction at the segment end.
        /// </summary>
        public enum DeletionDirectionMode
        {
            DefaultSymmetric,
            ExactPlaneCutForward,
            ExactPlaneCutBackward
        }

        /// <summary>
        /// Boxes are generated only from the first StationRangeChanged event or bounds change, so
        /// _boxes stays null until then.
        /// </summary>
        internal DeleteScanPointsByStationRange()
        {
            _deletionDirectionMode = DeletionDirectionMode.DefaultSymmetric;
            StationRange = StationRangeSelectionViewModel.GetOrCreate();
            StationRange.StationRangeChanged += (_, _) => { UpdateAfterPropertyHasChanged(); };
        }

        /// <summary>
        /// Bounds2D MinX/MaxX become the lateral limits and MinY/MaxY the vertical limits.
        /// </summary>
        internal DeleteScanPointsByStationRange(DeletionDirectionMode deletionDirectionMode, BSplineTrack track, double internalMin, double internalMax, Bounds2D bounds)
        {
            _deletionDirectionMode = deletionDirectionMode;
            StationRange = StationRangeSelectionViewModel.CreateTemporaryIndependentModel(track, internalMin, internalMax);
            _boundsL = bounds.MinX;
            _boundsR = bounds.MaxX;
            _boundsB = bounds.MinY;
            _boundsT = bounds.MaxY;
            // initialize boxes and validate
            UpdateAfterPropertyHasChanged();
            // Boxes are generated before validation; invalid bounds produce a default Bounds, and
            // the constructor then throws with the collected error text.
            ValidateAll();
            if (HasErrors)
                throw new ArgumentException(Errors);
        }

        /// <inheritdoc />
        public void Activate(PointCloud3DViewModel pointCloud3DViewModel)
        {
        }

        /// <inheritdoc />
        public void Deactivate(PointCloud3DViewModel pointCloud3DViewModel)
        {
        }

        /// <inheritdoc />
        [SuppressMessage("ReSharper", "AsyncMethodWithoutAwait")]
        public ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
        {
            // Point clicks have no effect in this mode and are always reported as handled.
            return ValueTask.FromResult(result: true);
        }

        public StationRangeSelectionViewModel StationRange { get; }

        /// <summary>
        /// Reads track and stations once per enumeration. It yields only non-empty blocks, and on
        /// cancellation it ends the sequence instead of throwing.
        /// </summary>
        public async IAsyncEnumerable<DeletionBlock> EnumerateCloudsAsync(IEnumerable<DeletionScanDataSource> scanData, [EnumeratorCancellation] CancellationToken ct)
        {
            var track = this.StationRange.Track;
            var internalStart = this.StationRange.InternalStartStation;
            var internalEnd = this.StationRange.InternalEndStation;

            // gracefully abort if station range is not covered by the track
            if (track is null ||
                internalStart < track.InternalBeginStation ||
                internalEnd > track.InternalEndStation)
            {
                yield break;
            }

            // gracefully abort if selected station range is empty
            if (internalEnd - internalStart <= 0)
            {
                yield break;
            }

            foreach (DeletionScanDataSource dataSource in scanData)
            {
                // Sources are processed sequentially, and each block is yielded before the next
                // source is started.
                DeletionBlock? db = await PreviewDeletionAsync(dataSource, ct);
                if (ct.IsCancellationRequested)
                {
                    yield break;
                }
                if (db is null || db.IsEmpty)
                {
                    continue;
                }
                yield return db;
            }
        }

        /// <summary>
        /// Returns null when no box is selected, when the operation is cancelled, or when nothing
        /// intersects without inversion. Otherwise it times three phases: per-box intersection,
        /// merging, and subtraction.
        /// </summary>
        private async ValueTask<DeletionBlock?> PreviewDeletionAsync(DeletionScanDataSource dataSource, CancellationToken ct)
        {
            Logger.InfoFormat("PreviewDeletion for {0}", dataSource);

            Stopwatch sw = Stopwatch.StartNew();
            // The source's own bounding box is passed to EnumerateRelevantBoxes so that boxes
            // missing the source can be skipped.
            OrientedBoundingBox3D clip = dataSource.BoundingBox;
            List<Cloud> removedClouds = new();
            Cloud sourceCloud = dataSource.GetOrCreateCloud();
            foreach (OrientedBoundingBox3D obb in this.EnumerateRelevantBoxes(clip))
            {
                if (ct.IsCancellationRequested)
                {
                    removedClouds.ForEach(c => c.Dispose());
                    return null;
                }

                // create intersection of source data point set with deletion box
                Cloud removedCloud;
                try
                {
                    removedCloud = await Task.Run(() =>
                    {
                        using FilterByBox filter = SdeFactory.CreateFilterByBox(obb);
                        // The filter splits the source into the inside and remainder parts; only the
                        // inside part is needed, so the remainder is disposed at once.
                        Cloud intersection = new Cloud(sourceCloud, filter, default(SdePointSource), out Cloud? remainder);
                        remainder?.Dispose();
                        return intersection;
                    }, ct);
                }
                catch
                {
                    removedClouds.ForEach(c => c.Dispose());
                    throw;
                }
                removedClouds.Add(removedCloud);
            }

            // Reached when no box was selected, for example when _boxes is null or none of them
            // intersects the source box.
            if (removedClouds.Count == 0)
            {
                Logger.Info("PreviewDeletion skipped without intersection");
                return null;
            }
            long intersectionTimeMs = sw.ElapsedMilliseconds;
            // The per-box clouds are merged into one, then disposed individually.
            Cloud deletionCloud = new(removedClouds);
            foreach (Cloud cloud in removedClouds)
            {
                cloud.Dispose();
            }

            // nothing to delete
            var noIntersection = deletionCloud.PointCount == 0;
            // Example: without inversion and zero merged points, the result is null. With
            // inversion, zero points continues, because the whole source becomes the result.
            if (ct.IsCancellationRequested || noIntersection && !InvertSelection)
            {
                deletionCloud.Dispose();
                return null;
            }

            long clipTimeMs = sw.ElapsedMilliseconds - intersectionTimeMs;
            // The complement of the deletion cloud: the whole source when nothing intersected
            // under inversion, otherwise the source minus the points inside the boxes, with a
            // recomputed bounding box.
            Cloud filteredDeletionCloud = noIntersection && InvertSelection
                ? new Cloud(new[] { sourceCloud })
                : await Task.Run(() => new Cloud(sourceCloud, deletionCloud, new SdeCloudSubtractionOperator() { RecomputeBoundingBox = true }), ct);

            // clipTimeMs covers merging and the emptiness check, and subtractionTimeMs covers
            // everything after that.
            long subtractionTimeMs = sw.ElapsedMilliseconds - intersectionTimeMs - clipTimeMs;
            // Without inversion the inside-box cloud is passed first; with inversion it is passed
            // second, so the two roles swap.
            var block = InvertSelection
                ? new DeletionBlock(dataSource, filteredDeletionCloud, deletionCloud)
                : new DeletionBlock(dataSource, deletionCloud, filteredDeletionCloud);

            Logger.InfoFormat(
                "PreviewDeletion in {0}ms ({1}+{2}+{3}) => {4}", 
                intersectionTimeMs + clipTimeMs + subtractionTimeMs, intersectionTimeMs, clipTimeMs,subtractionTimeMs, block);
            return block;
        }

        /// <summary>
        /// Returns an empty sequence while no boxes exist.
        /// </summary>
        private IEnumerable<OrientedBoundingBox3D> EnumerateRelevantBoxes(OrientedBoundingBox3D clip)
        {
            var boxes = this._boxes;
            if (boxes is null) return [];

            return this.InvertSelection 
                ? boxes
                // if no inversion: We only want those boxes that have some intersection with the clip, the other ones will degenerate after clip   
                : boxes.Where(w => w.Intersects(clip));
        }

        /// <summary>
        /// Draws the same geometry twice: once with front faces as points at alpha 245, then filled
        /// with alpha 70. Counter-clockwise winding is declared front and back faces are the cull
        /// face.
        /// </summary>
        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            var boxes = _boxes;
            if (gl == null || boxes == null)
            {
                return;
            }

            gl.LineWidth(1);
            gl.DepthFunc(SharpGL.Enumerations.DepthFunction.Less);
            gl.FrontFace(OpenGL.GL_CCW);
            gl.CullFace(OpenGL.GL_BACK);
            gl.Color((byte)0, (byte)99, (byte)163, (byte)245);

            gl.PolygonMode(SharpGL.Enumerations.FaceMode.Front, PolygonMode.Points);
            DrawBoxes(gl, cameraOffset, boxes);

            gl.Color((byte)0, (byte)99, (byte)163, (byte)70);
            gl.PolygonMode(SharpGL.Enumerations.FaceMode.Front, PolygonMode.Filled);
            DrawBoxes(gl, cameraOffset, boxes);
        }

        /// <summary>
        /// Indexes boxes[0] and boxes[^1], so the array must not be empty. Axis2 is the direction
        /// in which the chain advances, and Axis1 and Axis3 span each cross-section.
        /// </summary>
        private static void DrawBoxes(OpenGL gl, Point3D cameraOffset, OrientedBoundingBox3D[] boxes)
        {
            OrientedBoundingBox3D obb0 = boxes[0];

            // The start cap is the face at the first box's origin; p0..p3 are origin, +Axis1,
            // +Axis3 and +Axis1+Axis3, all shifted by cameraOffset.
            Point3D o0 = obb0.Origin - cameraOffset;
            Point3D p0 = o0;
            Point3D p1 = o0 + obb0.Axis1;
            Point3D o1 = o0 + obb0.Axis3;
            Point3D p2 = o1;
            Point3D p3 = o1 + obb0.Axis1;

            gl.Begin(OpenGL.GL_TRIANGLE_STRIP);
            gl.Vertex(p0);
            gl.Vertex(p1);
            gl.Vertex(p2);
            gl.Vertex(p3);
            gl.End();

            var obb1 = boxes[^1];
            // The end cap is the far face of the last box at origin+Axis2. p5 and p6 are emitted
            // in swapped order, which reverses the winding so this cap faces the opposite way.
            Point3D o2 = obb1.Origin - cameraOffset + obb1.Axis2;
            Point3D p4 = o2;
            Point3D p5 = o2 + obb1.Axis1;
            Point3D o3 = o2 + obb1.Axis3;
            Point3D p6 = o3;
            Point3D p7 = o3 + obb1.Axis1;

            gl.Begin(OpenGL.GL_TRIANGLE_STRIP);
            gl.Vertex(p4);
            gl.Vertex(p6);
            gl.Vertex(p5);
            gl.Vertex(p7);
            gl.End();

            // One strip covers the side walls of all boxes: for each box it alternates near-face
            // corners with far-face corners around all four sides and returns to p0/p4 to close
            // the ring.
            gl.Begin(OpenGL.GL_TRIANGLE_STRIP);
            foreach (OrientedBoundingBox3D obb in boxes)
            {
                Point3D o = obb.Origin- cameraOffset + obb.Axis2;
                p4 = o;
                p5 = o + obb.Axis1;
                p6 = o + obb.Axis3;
                p7 = p6 + obb.Axis1;

                gl.Vertex(p0);
                gl.Vertex(p4);
                gl.Vertex(p1);
                gl.Vertex(p5);
                gl.Vertex(p3);
                gl.Vertex(p7);
                gl.Vertex(p2);
                gl.Vertex(p6);
                gl.Vertex(p0);
                gl.Vertex(p4);

                // prepare next iteration
                p0 = p4;
                p1 = p5;
                p2 = p6;
                p3 = p7;
            }
            gl.End();
        }

        private readonly DeletionDirectionMode _deletionDirectionMode;
        /// <summary>
        /// Station step passed to DoubleRange.Uniform. Each pair of consecutive stations becomes
        /// one box, so n stations give n−1 boxes.
        /// </summary>
        private const double BoxResolution = 5; // meters

        /// <summary>
        /// Offsets from the track centre: L/R along the right direction and B/T along the upwards
        /// direction, as applied in GenerateBox.
        /// </summary>
        private double _boundsL = -3;
        private double _boundsR = 3;
        private double _boundsB = -1;
        private double _boundsT = 5;

        /// <summary>
        /// Each bounds setter also notifies its partner, whose validation rule compares against
        /// this value, and then regenerates the boxes.
        /// </summary>
        public double BoundsL
        {
            get { return _boundsL; }
            set
            {
                _boundsL = value;
                this.OnPropertyChanged(nameof(BoundsL));
                this.OnPropertyChanged(nameof(BoundsR));
                UpdateAfterPropertyHasChanged();
            }
        }

        public double BoundsR
        {
            get { return _boundsR; }
            set
            {
                _boundsR = value;
                this.OnPropertyChanged(nameof(BoundsR));
                this.OnPropertyChanged(nameof(BoundsL));
                UpdateAfterPropertyHasChanged();
            }
        }

        public double BoundsB
        {
            get { return _boundsB; }
            set
            {
                _boundsB = value;
                this.OnPropertyChanged(nameof(BoundsB));
                this.OnPropertyChanged(nameof(BoundsT));
                UpdateAfterPropertyHasChanged();
            }
        }

        public double BoundsT
        {
            get { return _boundsT; }
            set
            {
                _boundsT = value;
                this.OnPropertyChanged(nameof(BoundsT));
                this.OnPropertyChanged(nameof(BoundsB));
                UpdateAfterPropertyHasChanged();
            }
        }

        /// <summary>
        /// Example: -3, 3, -1, 5 gives Bounds2D(-3, -1, 3, 5). When l &gt;= r or b &gt;= t, it
        /// gives a default Bounds2D rather than a reversed one.
        /// </summary>
        public Bounds2D Bounds
        {
            get
            {
                double l = this._boundsL;
                double r = this._boundsR;
                double b = this._boundsB;
                double t = this._boundsT;
                return l < r && b < t ? new Bounds2D(l, b, r, t) : new Bounds2D();
            }
        }

        private bool _invertSelection;

        /// <summary>
        /// Boxes do not depend on inversion, so only SettingsChanged is raised and no regeneration
        /// is done.
        /// </summary>
        public bool InvertSelection
        {
            get { return _invertSelection; }
            set
            {
                _invertSelection = value;
                this.OnPropertyChanged(nameof(InvertSelection));
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// All comparisons are strict, so equal left/right or bottom/top values fail both rules of
        /// the pair.
        /// </summary>
        protected override IValidator<DeleteScanPointsByStationRange> Validator()
        {
            var validator = new InlineValidator<DeleteScanPointsByStationRange>();
            validator.RuleFor(vm => vm.BoundsL).LessThan(vm => vm.BoundsR);
            validator.RuleFor(vm => vm.BoundsR).GreaterThan(vm => vm.BoundsL);
            validator.RuleFor(vm => vm.BoundsB).LessThan(vm => vm.BoundsT);
            validator.RuleFor(vm => vm.BoundsT).GreaterThan(vm => vm.BoundsB);
            return validator;
        }

        public string DisplayName => Localizer.Get("DeleteScanPointsTool/DeleteStationRange");

        public event EventHandler<EventArgs>? SettingsChanged;

        private OrientedBoundingBox3D[]? _boxes;

        /// <summary>
        /// The active track is forwarded to and read from the station range model.
        /// </summary>
        BSplineTrack? IDeleteScanPointsMode.ActiveTrack
        {
            get => StationRange.Track;
            set => StationRange.Track = value;
        }

        /// <summary>
        /// The new array is assigned in one step, so Draw and the preview, which copy the field,
        /// see either the old array or the new one. The event is copied to a local before it is
        /// invoked.
        /// </summary>
        private void UpdateAfterPropertyHasChanged()
        {
            double ini0 = StationRange.InternalStartStation;
            double ini1 = StationRange.InternalEndStation;
            this._boxes = GenerateBoxes(StationRange.Track, ini0, ini1, _deletionDirectionMode, Bounds);
            var recalcRequired = SettingsChanged;
            recalcRequired?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when there is no track, when the range lies outside the track, or when the
        /// range or the bounds volume is empty.
        /// </summary>
        private static OrientedBoundingBox3D[]? GenerateBoxes(BSplineTrack? track, double internal0, double internal1, DeletionDirectionMode mode, Bounds2D bounds)
        {
            if (track is null || internal0 < track.InternalBeginStation || internal1 > track.InternalEndStation)
            {
                return null;
            }

            if (internal1 - internal0 <= 0 || bounds.Volume <= 0)
            {
                return null;
            }

            var newStations = DoubleRange.Uniform(internal0, internal1, BoxResolution).ToArray();
            var newBoxes = new OrientedBoundingBox3D[newStations.Length - 1];

            // Each evaluated station is reused as the start of the next box, so adjacent boxes
            // share a frame and every station is evaluated only once.
            ILocalTrackInfo prev = track.EvaluateAtInternalStation(newStations[0]);
            for (int i = 1; i < newStations.Length; i++)
            {
                double std = newStations[i];
                ILocalTrackInfo next = track.EvaluateAtInternalStation(std);
                newBoxes[i - 1] = GenerateBox(prev, next, mode, bounds);
                prev = next;
            }

            return newBoxes;
        }

        /// <summary>
        /// Extends the box along fw only, using scale = (w·fw)/|fw|². Example: with origin at x=0
        /// and fw=(10,0,0), a point at x=12 gives scale 1.2 and fw becomes (12,0,0); a point at
        /// x=−2 gives scale −0.2, moves the origin to x=−2 and fw becomes (12,0,0).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void EnsureBoxContains(ref Point3D origin, ref Vector3D fw, Point3D p)
        {
            Vector3D w = new Vector3D(origin, p);
            double inOrigin = Vector3D.DotProduct(fw, w);
            double scale = inOrigin / fw.SquaredLength();
            if (scale < 0)
            {
                origin += scale * fw;
                fw *= 1 - scale;
            }
            if (scale > 1)
            {
                fw *= scale;
            }
        }

        /// <summary>
        /// Builds one box between two evaluated stations, with forward, right and up axes and an
        /// origin corner.
        /// </summary>
        private static OrientedBoundingBox3D GenerateBox(ILocalTrackInfo ti0, ILocalTrackInfo ti1, DeletionDirectionMode mode, Bounds2D bounds)
        {
            Vector3D fwInternal;
            switch (mode)
            {
                case DeletionDirectionMode.DefaultSymmetric:
                    fwInternal = new Vector3D(ti0.TrackCenter, ti1.TrackCenter);
                    break;
                case DeletionDirectionMode.ExactPlaneCutForward:
                    fwInternal = ti0.DirectionForward;
                    break;
                case DeletionDirectionMode.ExactPlaneCutBackward:
                    fwInternal = ti1.DirectionForward; // the other way round is intended here!
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, mode.ToString());
            }

            Vector3D fw = fwInternal;
            // The averaged right direction is orthogonalised: up = ri×fw and then ri = fw×up make
            // all three axes mutually perpendicular before ri and up are scaled to the bounds
            // width and height.
            Vector3D ri = 0.5 * ti0.DirectionRight + 0.5 * ti1.DirectionRight;
            Vector3D up = Vector3D.CrossProduct(ri, fw);
            ri = Vector3D.CrossProduct(fw, up);
            ri = ri.ScaleToLength(bounds.Width);
            up = up.ScaleToLength(bounds.Height);

            // Compute box at beginning of station interval
            Point3D o = ti0.TrackCenter;
            Vector3D tiRi = ti0.DirectionRight;
            Vector3D tiUp = ti0.DirectionUpwards;

            // The box starts at the (MinX, MinY) corner of the start cross-section; the other
            // seven cross-section corners at both ends then stretch it along fw.
            Point3D or = o + bounds.MinX * tiRi + bounds.MinY * tiUp;
            EnsureBoxContains(ref or, ref fw, o + bounds.MaxX * tiRi + bounds.MinY * tiUp);
            EnsureBoxContains(ref or, ref fw, o + bounds.MinX * tiRi + bounds.MaxY * tiUp);
            EnsureBoxContains(ref or, ref fw, o + bounds.MaxX * tiRi + bounds.MaxY * tiUp);

            // Compute box at end of station interval
            o = ti1.TrackCenter;
            tiRi = ti1.DirectionRight;
            tiUp = ti1.DirectionUpwards;
            EnsureBoxContains(ref or, ref fw, o + bounds.MinX * tiRi + bounds.MinY * tiUp);
            EnsureBoxContains(ref or, ref fw, o + bounds.MaxX * tiRi + bounds.MinY * tiUp);
            EnsureBoxContains(ref or, ref fw, o + bounds.MinX * tiRi + bounds.MaxY * tiUp);
            EnsureBoxContains(ref or, ref fw, o + bounds.MaxX * tiRi + bounds.MaxY * tiUp);

            // The constructor receives ri, fw and up in that order; drawing relies on fw being the
            // advancing axis.
            return new OrientedBoundingBox3D(or, ri, fw, up);
        }
    }
}
