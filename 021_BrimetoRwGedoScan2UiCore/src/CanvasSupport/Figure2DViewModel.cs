/*
 * Scales the raster outline of an IGeometry, its point of interest and the coordinate origin into
 * canvas pixels for a 2D preview, with optional left-right and top-bottom mirroring. SetShape
 * computes one scale and offset for all three and writes Points, Origin and PointOfInterest. It
 * reads CanvasWidth and CanvasHeight at call time, so resizing does not rescale on its own.
 * Toggling either mirror flag clears the figure through SetShape(null), so SetShape has to be
 * called again with the geometry afterwards.
 */
using System;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.Core.ViewModels;
using System.Windows;
using System.Windows.Media;

namespace Brimeto.Rw.GedoScan2.Ui.Core.CanvasSupport
{
    public readonly struct PointMarker2D
    {
        /// <summary>
        /// An undefined point is replaced by (0,0), so a cleared marker sits at the canvas origin
        /// rather than at undefined coordinates.
        /// </summary>
        public PointMarker2D(Point2D point, SolidColorBrush color, double size = 10.0)
        {
            MarkedPoint = point.IsUndefined ? new Point2D(0.0, 0.0) : point;
            Color = color;
            Size = size;
        }

        public Point2D MarkedPoint { get; }

        public double Size { get; }

        /// <summary>
        /// Xminus through Yplus give a square of side 2×Size centred on the point. With Size 10 at
        /// (50,40), it spans x 40–60 and y 30–50.
        /// </summary>
        public double Xminus => MarkedPoint.X - Size;

        public double Xplus => MarkedPoint.X + Size;

        public double Yminus => MarkedPoint.Y - Size;

        public double Yplus => MarkedPoint.Y + Size;

        public double Xmiddle => MarkedPoint.X;

        public double Ymiddle => MarkedPoint.Y;

        public SolidColorBrush Color { get; }
    }

    public class Figure2DViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The shape is computed with the canvas size current at this moment, which is zero on a
        /// fresh instance.
        /// </summary>
        public Figure2DViewModel(IGeometry geometry)
        {
            SetShape(geometry);
        }

        // Mirroring. Mirror mode left-right
        public bool MirrorMode
        {
            get => _mirrorMode;
            set
            {
                if (_mirrorMode != value)
                {
                    _mirrorMode = value;
                    // The figure is cleared rather than redrawn, because the geometry is not
                    // stored.
                    SetShape(null);
                    OnPropertyChanged(nameof(MirrorMode));
                }
            }
        }

        // Mirror mode top-bottom
        public bool MirrorVerticalMode
        {
            get => _mirrorVerticalMode;
            set
            {
                if (_mirrorVerticalMode != value)
                {
                    _mirrorVerticalMode = value;
                    SetShape(null);
                    OnPropertyChanged(nameof(MirrorVerticalMode));
                }
            }
        }

        public PointMarker2D Origin
        {
            get => _origin;
            set
            {
                // Only the marked point is compared, so a new marker at the same position with a
                // different brush or size is ignored.
                if (_origin.MarkedPoint != value.MarkedPoint)
                {
                    _origin = value;
                    OnPropertyChanged(nameof(Origin));
                }
            }
        }

        public PointMarker2D PointOfInterest
        {
            get => _pointOfInterest;
            set
            {
                if (_pointOfInterest.MarkedPoint != value.MarkedPoint)
                {
                    _pointOfInterest = value;
                    OnPropertyChanged(nameof(PointOfInterest));
                }
            }
        }

        // Clone PointCollection before setting it here
        public PointCollection Points
        {
            get => _points;
            set
            {
                // When the current value is null, any assignment raises PropertyChanged, even
                // assigning null again.
                if (_points == null || !_points.Equals(value))
                {
                    _points = value;
                    OnPropertyChanged(nameof(Points));
                }
            }
        }

        public double CanvasWidth
        {
            get => _canvasWidth;
            set
            {
                // Differences below 1e-10 count as equal and raise no PropertyChanged.
                if (Math.Abs(_canvasWidth - value) > 1E-10)
                {
                    _canvasWidth = value;
                    OnPropertyChanged(nameof(CanvasWidth));
                }
            }
        }

        public double CanvasHeight
        {
            get => _canvasHeight;
            set
            {
                if (Math.Abs(_canvasHeight - value) > 1E-10)
                {
                    _canvasHeight = value;
                    OnPropertyChanged(nameof(CanvasHeight));
                }
            }
        }

        public SolidColorBrush BrushDisabled { get; set; } = Brushes.SlateGray;

        public SolidColorBrush BrushOrigin { get; set; } = new(Color.FromRgb(251, 173, 38));

        public SolidColorBrush BrushPointOfInterest { get; set; } = new(Color.FromRgb(0, 99, 163));

        #endregion Fields

        #region 2D drawing helpers

        // Take care of mirror mode as well
        public void SetShape(IGeometry? geometry)
        {
            if (geometry == null)
            {
                // Clear the shape
                PointOfInterest = new PointMarker2D(Point2D.Undefined, BrushDisabled);
                Origin = new PointMarker2D(Point2D.Undefined, BrushDisabled);
                Points = null;
                return;
            }

            // The outline bounds are widened to include the point of interest and (0,0), so all
            // three end up inside the scaled area.
            Bounds2D bounds = geometry.GetSize();
            // The point of interest is not included in the scaling points!
            bounds = bounds.Including(geometry.PointOfInterest);
            // The origin is included as well (located in lower left corner of canvas
            bounds = bounds.Including(new Point2D(0.0, 0.0));

            // Determine the scaling
            double scaleX = CanvasWidth / bounds.Width * 0.8; // 10% margin
            // Each axis is scaled on its own to fill 80% of the canvas, so the aspect ratio is not
            // preserved. For example, a 200×200 canvas with bounds x -10..0 and y 0..10 gives a
            // scale of 16 on both axes.
            double scaleY = CanvasHeight / bounds.Height * 0.8; // 10% margin
            // Moves the bounds minimum to 10% of the canvas. In the example, offset is (180,20),
            // so outline point (-10,0) maps to (20,20) before the flip in ToCanvas.
            Point2D offset = -new Point2D(scaleX * bounds.MinX, scaleY * bounds.MinY) + 0.1 * new Point2D(CanvasWidth, CanvasHeight);

            var poolf = ToCanvas(geometry.PointOfInterest, scaleX, scaleY, offset);
            PointOfInterest = new PointMarker2D(poolf, BrushPointOfInterest);
            Origin = new PointMarker2D(ToCanvas(new Point2D(), scaleX, scaleY, offset), BrushOrigin);

            var col = new PointCollection();
            foreach (Point2D point in geometry.RasterPoints())
            {
                Point2D pointcan = ToCanvas(point, scaleX, scaleY, offset);
                col.Add(new Point(pointcan.X, pointcan.Y));
            }

            // Frozen so the published collection cannot be changed afterwards.
            col.Freeze();
            Points = col;
        }

        /// <summary>
        /// Converts normalized point coordinates to the current canvas
        /// </summary>
        /// <param name="point">The point to convert</param>
        /// <param name="scaleX">Scaling in x-direction</param>
        /// <param name="scaleY">Scaling in y-direction</param>
        /// <param name="offset">Offset in measure units</param>
        private Point2D ToCanvas(Point2D point, double scaleX, double scaleY, Point2D offset)
        {
            // convert to canvas coordinates
            double x = scaleX * point.X + offset.X;
            double y = scaleY * point.Y + offset.Y;
            // Canvas y grows downward, so y is flipped by default as CanvasHeight − y, while
            // MirrorVerticalMode turns that flip off. MirrorMode flips x. In the example, y 20
            // becomes 180 and the point of interest (0,10) lands at (180,20).
            return new Point2D(MirrorMode ? CanvasWidth - x : x, MirrorVerticalMode ? y : CanvasHeight - y);
        }

        #endregion 2D drawing helpers

        #region Private fields

        private double _canvasHeight;
        private double _canvasWidth;
        private bool _mirrorMode;
        private bool _mirrorVerticalMode;
        private PointMarker2D _origin;
        private PointMarker2D _pointOfInterest;
        private PointCollection? _points;

        #endregion Private fields
    }
}
