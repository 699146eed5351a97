/*
 * Sample figure that gives the view model a three-vertex platform outline with point of interest
 * (0,10) and a 200×200 canvas.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.GedoScan2.Ui.Core.CanvasSupport
{
    public class FigureTestViewModel : Figure2DViewModel
    {
        public FigureTestViewModel() : base(CreateTestShape())
        {
            // The base constructor has already called SetShape on a zero canvas, so the shape is
            // drawn again once the sizes are set.
            CanvasWidth = 200;
            CanvasHeight = 200;
            SetShape(CreateTestShape());
        }

        private static PlatformGeometry CreateTestShape()
        {
            var vertices = new List<Point2D>();
            vertices.Add(new Point2D(0, 0));
            vertices.Add(new Point2D(-10, 0));
            vertices.Add(new Point2D(-10, 10));
            return new PlatformGeometry("test", vertices, new Point2D(0, 10));
        }
    }
}
