/*
 * Figure view model preloaded with a fixed three-point shape on a 200 by 200 canvas, with its
 * point of interest at (0, 10, 0); the same point list serves as both raster and measurement
 * points.
 */
using System.Collections.Generic;
using Brimeto.Bellerio.GedoScanOfficeTool.Core;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.Settings;

public class FigureTestViewModel : GroundCoilFigureViewModel
{
    public FigureTestViewModel() : base(CreateTestShape())
    {
        CanvasWidth = 200;
        CanvasHeight = 200;
        SetShape(CreateTestShape());
    }

    private static GroundCoilGeometry CreateTestShape()
    {
        var points = new List<Point3D>();
        points.Add(new Point3D(0, 0, 0));
        points.Add(new Point3D(-10, 0, 0));
        points.Add(new Point3D(-10, 10, 0));
        return new GroundCoilGeometry("test", points, new Point3D(0, 10, 0), points);
    }
}
