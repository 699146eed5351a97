/*
 * Holds a coil outline as a point raster plus a point of interest and measurement points named P1,
 * P2 and so on. AddTransformation moves the raster and measurement points in place and composes
 * the mapping onto Transformation, which therefore maps original coordinates to current ones.
 * PointOfInterest is never moved by it. Measurement points are numbered by planar distance from a
 * bounding-box reference chosen by SetMeasurementPoints.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;
using System;
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Vector3D = Brimeto.Rw.Core.VectorMath.Vector3D;

namespace Brimeto.Bellerio.GedoScanOfficeTool.Core
{
    public class GroundCoilGeometry
    {
        public GroundCoilGeometry(string name, List<Point3D> points, Point3D pointOfInterest,
            IEnumerable<Point3D> measurementPoints)
        {
            Name = name;
            _rasterizedFigure = points.ToArray();
            Transformation = p => p;
            PointOfInterest = pointOfInterest;
            // LeftRail with false takes the final else branch, so numbering starts from the (minX,
            // minY) corner.
            SetMeasurementPoints(measurementPoints, MeasurementReference.LeftRail, false);
        }

        public GroundCoilGeometry(string name, List<Point3D> points,
            IEnumerable<Point3D> measurementPoints)
        {
            Name = name;
            _rasterizedFigure = points.ToArray();
            Transformation = p => p;
            // Must run after the raster is stored; it is the bounding-box midpoint, not the
            // average of the points.
            PointOfInterest = CenterOfShape();
            SetMeasurementPoints(measurementPoints, MeasurementReference.LeftRail, false);
        }

        public GroundCoilGeometry(string name, List<Point3D> points, Point3D pointOfInterest,
            List<(string, Point3D)> measurementPoints)
        {
            Name = name;
            _rasterizedFigure = points.ToArray();
            Transformation = p => p;
            PointOfInterest = pointOfInterest;
            // Copies into a new list, so a clone does not share its measurement list with the
            // source.
            _measurementPoints = new List<(string, Point3D)>();
            foreach ((string, Point3D) point in measurementPoints)
            {
                _measurementPoints.Add((point.Item1, point.Item2));
            }
        }

        public string Name { get; private set; }
        public Func<Point3D, Point3D> Transformation { get; internal set; }
        public Point3D PointOfInterest { get; }
        public List<(string name, Point3D point)> MeasurementPoints => _measurementPoints;

        public IEnumerable<Point3D> RasterPoints()
        {
            foreach (Point3D p in _rasterizedFigure)
                yield return p;
        }

        /// <summary>
        /// Builds a new raster array and measurement list but keeps the composed Transformation.
        /// </summary>
        public GroundCoilGeometry Clone()
        {
            return new GroundCoilGeometry(Name, _rasterizedFigure.ToList(), PointOfInterest,
                _measurementPoints)
            { Transformation = Transformation };
        }

        /// <summary>
        /// Returns {maxX, minX, maxY, minY, maxZ, minZ}. For example, points (0,0,0) and (2,4,1)
        /// give {2, 0, 4, 0, 1, 0}. An empty raster leaves the MaxValue and MinValue seeds in
        /// place.
        /// </summary>
        public double[] GetSize()
        {
            double minX = Double.MaxValue;
            double maxX = Double.MinValue;
            double minY = Double.MaxValue;
            double maxY = Double.MinValue;
            double minZ = Double.MaxValue;
            double maxZ = Double.MinValue;

            foreach (Point3D point in _rasterizedFigure)
            {
                if (point.X < minX)
                    minX = point.X;
                if (point.Y < minY)
                    minY = point.Y;

                if (point.X > maxX)
                    maxX = point.X;
                if (point.Y > maxY)
                    maxY = point.Y;

                if (point.Z > maxZ)
                    maxZ = point.Z;
                if (point.Z < minZ)
                    minZ = point.Z;
                
            }

            double[] size = { maxX, minX, maxY, minY, maxZ, minZ };
            return size;
        }

        private Point3D CenterOfShape()
        {
            double[] size = GetSize();

            // With {2, 0, 4, 0, 1, 0} this gives (1, 2, 0.5). An empty raster gives (0, 0, 0),
            // because MaxValue plus MinValue is zero.
            return new Point3D((size[0] + size[1]) / 2, (size[2] + size[3]) / 2, (size[4] + size[5])/2);
        }

        public void AddTransformation(Func<Point3D, Point3D> transformation)
        {
            for (int i = 0; i < _rasterizedFigure.Length; i++)
                _rasterizedFigure[i] = transformation(_rasterizedFigure[i]);

            for (int i = 0; i < _measurementPoints.Count; i++)
                _measurementPoints[i] = (_measurementPoints[i].Item1,
                    transformation(_measurementPoints[i].Item2));

            // The current delegate is captured first; reading Transformation inside the new lambda
            // would make it call itself.
            Func<Point3D, Point3D> previousTransformation = Transformation;
            Transformation = p => transformation(previousTransformation(p));
        }

        #region private fields
        private List<(string name, Point3D point)> _measurementPoints;
        private readonly Point3D[] _rasterizedFigure;
        #endregion

        /// <summary>
        /// A true comeFromBackGround measures from maxY and false from minY. LeftRail, RightRail
        /// and CenterOfTrack use minX, maxX and mid-X. Z is NaN but unused, since len measures only
        /// in XY. With a box x 0..2 and y 0..4, RightRail and false give reference (2, 0), so (2,
        /// 1) at distance 1 becomes P1 ahead of (0, 0) at distance 2. Ties keep input order, and
        /// the old list is replaced.
        /// </summary>
        internal void SetMeasurementPoints(
             IEnumerable<Point3D> points,
             MeasurementReference reference,
             bool comeFromBackGround)
        {
            Point3D refPoint;
            double[] size = GetSize();
            if (reference == MeasurementReference.LeftRail & comeFromBackGround)
            {
                refPoint = new Point3D(size[1], size[2], Double.NaN);
            }
            else if (reference == MeasurementReference.CenterOfTrack & comeFromBackGround)
            {
                refPoint = new Point3D((size[0]+size[1])/2, size[2], Double.NaN);
            }
            else if (reference == MeasurementReference.RightRail & comeFromBackGround)
            {
                refPoint = new Point3D(size[0], size[2], Double.NaN);
            }
            else if (reference == MeasurementReference.RightRail & !comeFromBackGround)
            {
                refPoint = new Point3D(size[0], size[3], Double.NaN);
            }
            else if (reference == MeasurementReference.CenterOfTrack & !comeFromBackGround)
            {
                refPoint = new Point3D((size[0] + size[1]) / 2, size[3], Double.NaN);
            }
            else
            {
                refPoint = new Point3D(size[1], size[3], Double.NaN);
            }
            Func<Point3D, double> len = p => Math.Sqrt(Math.Pow(p.X - refPoint.X, 2) + Math.Pow(p.Y - refPoint.Y, 2));
            var measurementPoints =new List<(string name, Point3D point)>();
            int i = 1;
            foreach (Point3D point in points.OrderBy(p=>len(p)))
            {
                string name= "P" + i;
                measurementPoints.Add((name, point));
                i++;
            }
            _measurementPoints = measurementPoints;
        }
    }
}
