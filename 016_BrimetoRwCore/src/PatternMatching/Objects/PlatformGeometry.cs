/*
 * Holds a named 2D figure as a raster of points together with a point of interest. Callers can
 * apply point transformations that rewrite the stored points in place and are also composed into
 * Transformation, so Transformation maps an original point to its current position. Clone copies
 * the point array, so later transformations of one copy do not affect the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.PatternMatching.Objects
{
    public class PlatformGeometry : IGeometry
    {
        private readonly Point2D[] _rasterizedFigure;

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }

        public Func<Point2D, Point2D> Transformation { get; internal set; }

        public Point2D PointOfInterest { get; }

        public PlatformGeometry(string name, List<Point2D> points, Point2D pointOfInterest)
        {
            Name = name;
            _rasterizedFigure = points.ToArray();
            Transformation = p => p;
            PointOfInterest = pointOfInterest;
        }

        public IEnumerable<Point2D> RasterPoints()
        {
            foreach (var point in _rasterizedFigure)
            {
                // Reads from the live array when enumerated, not when called.
                yield return point;
            }
        }

        public PlatformGeometry Clone()
        {
            return new PlatformGeometry(Name, _rasterizedFigure.ToList(), PointOfInterest)
            {
                Transformation = Transformation
            };
        }

        public Bounds2D GetSize()
        {
            return new Bounds2D(_rasterizedFigure);
        }

        public void AddTransformation(Func<Point2D, Point2D> transformation)
        {
            for (var i = 0; i < _rasterizedFigure.Length; i++)
            {
                _rasterizedFigure[i] = transformation(_rasterizedFigure[i]);
            }
            var previousTransformation = Transformation;
            // The earlier transformation is applied first; PointOfInterest is not transformed.
            Transformation = p => transformation(previousTransformation(p));
        }
    }
}
