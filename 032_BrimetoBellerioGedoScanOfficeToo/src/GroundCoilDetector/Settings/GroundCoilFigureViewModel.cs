/*
 * Turns a ground coil geometry into canvas coordinates for drawing: a polyline of the shape, a
 * marker at the geometry origin, a red marker at its point of interest and blue markers at its
 * measurement points. SetShape does the whole conversion at once and reads CanvasWidth and
 * CanvasHeight only then. The canvas size must therefore be set before SetShape, because changing
 * it later does not redraw. Each property raises a change notification only when its value
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Brimeto.Bellerio.GedoScanOfficeTool.Core;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.CanvasSupport;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.Settings;

public class GroundCoilFigureViewModel : ViewModelBase
{
    private double _canvasHeight;
    private double _canvasWidth;
    private PointMarker2D _origin;
    private PointMarker2D _pointOfInterest;
    private List<PointMarker2D>? _measurementPoints;
    private PointCollection? _points;
    public GroundCoilFigureViewModel(GroundCoilGeometry? geometry)
    {
        SetShape(geometry);
    }


    public PointMarker2D Origin
    {
        get => _origin;
        set
        {
            // Only the marked position is compared, so a new marker at the same position with
            // another brush raises no notification.
            if (_origin.MarkedPoint != value.MarkedPoint)
            {
                _origin = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }
    }

    public List<PointMarker2D> MeasurementPoints
    {
        get => _measurementPoints;
        set
        {
            if (_measurementPoints is null || !_measurementPoints.Equals(value))
            {
                _measurementPoints = value;
                OnPropertyChanged();
            }
        }
    }

    public PointCollection? Points
    {
        get => _points;
        set
        {
            if (_points is null || !_points.Equals(value))
            {
                _points = value;
                OnPropertyChanged();
            }
        }
    }
    public double CanvasWidth
    {
        get => _canvasWidth;
        set
        {
            if (Math.Abs(_canvasWidth - value) > 1e-10)
            {
                _canvasWidth = value;
                OnPropertyChanged();
            }
        }
    }

    public double CanvasHeight
    {
        get => _canvasHeight;
        set
        {
            if (Math.Abs(_canvasHeight - value) > 1e-10)
            {
                _canvasHeight = value;
                OnPropertyChanged();
            }
        }
    }

    public void SetShape(GroundCoilGeometry? geometry)
    {
        Points = ConvertfigureToPoints(geometry);
    }

    private PointCollection? ConvertfigureToPoints(GroundCoilGeometry? geometry)
    {
        // Without a geometry, both markers move to an undefined position and the polyline is
        // cleared.
        if (geometry is null)
        {
            PointOfInterest = new PointMarker2D(Point2D.Undefined, 
                new SolidColorBrush(Colors.SlateGray), 10);
            Origin = new PointMarker2D(Point2D.Undefined, 
                new SolidColorBrush(Colors.SlateGray), 10);
            MeasurementPoints = new List<PointMarker2D>();
            return null;
        }
        
        var geometrySize = geometry.GetSize();
        // The four bounds from GetSize are widened by the point of interest: entries 0 and 2 take
        // the larger, and entries 1 and 3 the smaller, of their value and the point's X or Y.
        geometrySize[0] = geometry.PointOfInterest.X > geometrySize[0] ? 
            geometry.PointOfInterest.X : geometrySize[0];
        geometrySize[1] = geometry.PointOfInterest.X < geometrySize[1] ? 
            geometry.PointOfInterest.X : geometrySize[1];
        geometrySize[2] = geometry.PointOfInterest.Y > geometrySize[2] ? 
            geometry.PointOfInterest.Y : geometrySize[2];
        geometrySize[3] = geometry.PointOfInterest.Y < geometrySize[3] ? 
            geometry.PointOfInterest.Y : geometrySize[3];
        
        // 80% of the canvas is used for the shape, leaving the 10% margin added below on each
        // side; X coordinates use scaleHeight and Y coordinates use scaleWidth. Example:
        // CanvasHeight 150 with size[1] - size[0] = 10 gives 150 / 10 * 0.8 = 12 pixels per unit.
        // A zero span divides by zero and yields an infinite or NaN scale.
        var scaleHeight = (CanvasHeight / (geometrySize[1] - geometrySize[0])) * 0.8;
        var scaleWidth = (CanvasWidth / (geometrySize[3] - geometrySize[2])) * 0.8;

        var overlapCorrection = new Point2D(CanvasWidth * 0.1, CanvasHeight * 0.1);
        
        // The shift maps the bounds in entries 0 and 2 onto the 10% margin; the origin marker sits
        // at this shift because the geometry's (0, 0) lands there.
        var shift = new Point2D(scaleHeight * (-geometrySize[0]), scaleWidth * (-geometrySize[2])) + overlapCorrection;
        
        Origin = new PointMarker2D(shift, 
            new SolidColorBrush(Color.FromRgb(0, 30, 255)), 10);
        
        var figurePoints = new PointCollection();
        
        foreach (var point in geometry.RasterPoints())
        {
            var renderedPoint = new Point2D(scaleHeight * point.X, scaleWidth * point.Y) + shift;
            figurePoints.Add(new System.Windows.Point(renderedPoint.X, renderedPoint.Y));
        }

        var pointOFInterest = new Point2D(scaleHeight * geometry.PointOfInterest.X, 
            scaleWidth * geometry.PointOfInterest.Y) + shift;
        PointOfInterest = new PointMarker2D(pointOFInterest,
            new SolidColorBrush(Color.FromRgb(255, 20, 20)), 10);
        
        var measurementPoints = new List<PointMarker2D>();
        var brush = new SolidColorBrush(Color.FromRgb(0, 30, 255));
        // Measurement points are stored as pairs, and only the second element, the point, is
        // drawn.
        foreach (var point in geometry.MeasurementPoints.Select(x => x.Item2))
        {
            var renderedPoint = new Point2D(scaleHeight * point.X, scaleWidth * point.Y) + shift;
            measurementPoints.Add(new PointMarker2D(renderedPoint, brush, 10));
        }

        MeasurementPoints = measurementPoints;
        
        return figurePoints;
    }
}
