/*
 * Provides the box-based deletion mode. An interactive resizable box in the 3D view marks a
 * region, and each candidate source is split by a box filter into kept and removed clouds. Moving
 * or resizing the box, clicking a scan point or toggling inversion raises SettingsChanged so
 * listeners can recompute. EnumerateCloudsAsync takes the box as it is at the start, shares one
 * filter across all sources and runs each split on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SharpGL;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive;
using Brimeto.Sde;
using ViewModelBase = Brimeto.Rw.Wpf.Core.ViewModels.ViewModelBase;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Modes
{
    public sealed class DeleteScanPointsByBox : ViewModelBase, IDeleteScanPointsMode, IOpenGlObject
    {
        public string DisplayName { get; } = Localizer.Get("DeleteScanPointsTool/DeleteBox");
        private readonly ResizableBox _box;
        private bool _invertSelection;

        public DeleteScanPointsByBox()
        {
            _box = new ResizableBox(new Point3D(), Vector3D.XAxis, Vector3D.YAxis, Vector3D.ZAxis, 0.03);
            _box.PositionChanged += BoxOnPositionChanged;
            _box.SizeChanged += BoxOnSizeChanged;
        }

        private void BoxOnSizeChanged(object sender, EventArgs e)
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void BoxOnPositionChanged(object sender, EventArgs e)
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public BSplineTrack ActiveTrack
        {
            get;
            set;
        }

        public bool HasErrors => false;

        public bool InvertSelection
        {
            get => _invertSelection;
            set
            {
                _invertSelection = value;
                OnPropertyChanged(nameof(InvertSelection));
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Activate(PointCloud3DViewModel pointCloud3DViewModel)
        {
            // Every activation resets the box to one unit per side, whatever size it was left at.
            _box.Width = 1.0;
            _box.Length = 1.0;
            _box.Height = 1.0;

            pointCloud3DViewModel.Add(_box);
        }

        public void Deactivate(PointCloud3DViewModel pointCloud3DViewModel)
        {
            // The box is removed through InteractiveObjects, while Activate adds it through Add.
            pointCloud3DViewModel.InteractiveObjects.Remove(_box);
        }

        public ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
        {
            if (pickingResult == null)
                return new ValueTask<bool>(false);

            // A click moves the box by the offset from its current position to the picked point.
            // For example, a box at (0,0,0) clicked at (2,1,0) moves by (2,1,0). An offset whose
            // squared length is at most 1e-6 is ignored, but the click still counts as handled.
            var selectedPoint = _box.GetPosition();

            var newPoint = pickingResult.Point;
            var vector = new Vector3D(selectedPoint, newPoint);

            if (vector.SquaredLength() <= 0.000001)
                return new ValueTask<bool>(true);

            _box.Move(vector);
            SettingsChanged?.Invoke(this, EventArgs.Empty);
            return new ValueTask<bool>(true);
        }

        private static OrientedBoundingBox3D ToObb(ResizableBox box)
        {
            return new OrientedBoundingBox3D(box.LowerLeft, box.Axis1, box.Axis2, box.Axis3);
        }

        private DeletionBlock CreateDeletionBlock(DeletionScanDataSource dataSource, FilterByBox filter)
        {
            // The Cloud constructor returns the filtered cloud and, through the out argument, its
            // complement. InvertSelection decides which of the two DeletionBlock receives in which
            // position.
            var cloud = new Cloud(dataSource.GetOrCreateCloud(), filter, SdePointSource.Real, out var inverseCloud);
            if (!InvertSelection)
                return new(dataSource, cloud, inverseCloud);
            else
                return new(dataSource, inverseCloud, cloud);
        }

        public async IAsyncEnumerable<DeletionBlock> EnumerateCloudsAsync(IEnumerable<DeletionScanDataSource> scanData, [EnumeratorCancellation] CancellationToken ct)
        {
            var obb = ToObb(_box);
            // One filter is built from the box once and disposed when enumeration ends, so moving
            // the box later does not change this run.
            using var filter = SdeFactory.CreateFilterByBox(obb);

            foreach (var dataSource in scanData)
            {
                if (ct.IsCancellationRequested)
                    break;

                // A source whose box misses the selection is skipped only without inversion. With
                // inversion, all its points lie outside the box, so it is still split.
                if (false == dataSource.BoundingBox.Intersects(obb) && false == InvertSelection)
                    continue;

                // Cancellation is checked before each source and also passed to Task.Run. Blocks
                // that come out empty are not yielded.
                var deletionBlock = await Task.Run(() => CreateDeletionBlock(dataSource, filter), ct);
                if (deletionBlock.IsEmpty)
                    continue;

                yield return deletionBlock;
            }
        }

        public event EventHandler<EventArgs> SettingsChanged;

        /// <summary>
        /// Draws nothing itself.
        /// </summary>
        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
        }
    }
}
