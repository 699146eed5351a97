/*
 * Fits inertial data to surveyed reference points. A single point only sets a translation. With
 * several points, each consecutive pair is refined in turn by rotating, scaling and, for the first
 * pair only, translating the working copies. LinearCorrection must run first, because it fills the
 * per-pair rotations and scale factors that GetStatistics and TransformData read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.IMU.Legacy.Internal
{
    internal class FixPointGrid
    {
        /// <summary>
        /// Working copies that the corrections move; _originalPoints keeps the caller's list for
        /// statistics.
        /// </summary>
        private readonly List<DistantReferencePoint> _coordinates;
        private readonly List<DistantReferencePoint> _originalPoints;
        private Matrix3D[] _rotations;
        /// <summary>
        /// One entry per consecutive point pair; both arrays stay null after a one-point
        /// correction.
        /// </summary>
        private double[] _scalingFactors;
        public Vector3D Translation;
        
        internal FixPointGrid(List<DistantReferencePoint> referencePoints)
        {
            _originalPoints = referencePoints;
            _coordinates = referencePoints.Select(p => p.Clone()).ToList();
        }

        /// <summary>
        /// An empty list throws InvalidDataException. One point takes the translation-only path;
        /// two or more take the pairwise fit.
        /// </summary>
        internal void LinearCorrection(bool noScale, bool noRotate)
        {
            if (!_coordinates.Any())
            {
                throw new InvalidDataException("Not enough reference points");
            }

            if (_coordinates.Count == 1)
            {
                LinearOnePointCorrection();
            }
            else
            {
                LinearNPointCorrection(noScale, noRotate);
            }
        }

        /// <summary>
        /// The single point's surveyed position becomes the translation. Nothing is rotated or
        /// scaled.
        /// </summary>
        private void LinearOnePointCorrection()
        {
            Translation = _coordinates.First().ReferencePoint;
        }

        /// <summary>
        /// For pair l, up to 20 passes compute a correction and apply it to point l and every later
        /// point. Point l is rotated in place. Each later point is rotated and placed at point l's
        /// left rail inner edge plus its scaled, rotated connection vector, so the shape beyond l
        /// turns and stretches around point l.
        /// </summary>
        private void LinearNPointCorrection(bool noScale, bool noRotate)
        {
            Translation = new Vector3D(0, 0, 0);
            _rotations = new Matrix3D[_coordinates.Count - 1];
            _scalingFactors = new double[_coordinates.Count - 1];

            var firstLeftInside = _coordinates[0].GetIMULeftRailInnerEdge();

            for (var l = 0; l < _coordinates.Count - 1; l++)
            {
                var maxIteration = 0;
                var overallRotation = Matrix3D.Identity;
                var overallScaling = 1.0;
                var error = double.MaxValue;
                // Taken once per pair before iterating and then updated in place, so scaling and
                // rotation compound across passes.
                var connections = GetConnections(_coordinates, l);

                // Stops when the pair's summed residual length reaches 1e-4 or after 20 passes,
                // whichever comes first.
                while (error > 1e-4 && maxIteration < 20)
                {
                    var pointPair = new[] {_coordinates[l], _coordinates[l + 1]};

                    IMUDataSynchronization.ComputeLinearCorrections(pointPair, out var correctionMatrix,
                        out var scalingFactor, out var translationVector);

                    // Only the first pair shifts the data. The shift goes to all points and
                    // accumulates in Translation.
                    if (l == 0)
                    {
                        // Apply translation for first point
                        foreach (var point in _coordinates)
                        {
                            point.IMUData.Position += translationVector;
                        }

                        Translation += translationVector;
                    }

                    // Apply rotation and scaling. Not compatible with translation.
                    for (var j = l; j < _coordinates.Count; j++)
                    {
                        if (j == l)
                        {
                            var oldLeftCoord = _coordinates[l].GetIMULeftRailInnerEdge();
                            _coordinates[l].IMUData.RotateCoordinates(correctionMatrix);

                            // For the first pair, a point whose left inner edge is not at the
                            // origin is moved by the change in firstLeftInside under this pass's
                            // scale and rotation: old − first + s·R·first.
                            if (l == 0 && oldLeftCoord.Distance(new Point3D(0, 0, 0)) > 0)
                            {
                                oldLeftCoord -= firstLeftInside;
                                firstLeftInside = scalingFactor * correctionMatrix * firstLeftInside;
                                oldLeftCoord += firstLeftInside;
                            }

                            _coordinates[l].IMUData.Position = oldLeftCoord;
                        }
                        else
                        {
                            _coordinates[j].IMUData.RotateCoordinates(correctionMatrix);
                            // Entry j − 1 belongs to point j, matching the layout built by
                            // GetConnections.
                            connections[j - 1] = scalingFactor * correctionMatrix * connections[j - 1];
                            _coordinates[j].IMUData.Position =
                                _coordinates[l].GetIMULeftRailInnerEdge() + connections[j - 1];
                        }
                    }

                    // The flags affect only the stored per-pair rotation and scale; the working
                    // copies are corrected either way.
                    overallRotation = noRotate ? overallRotation : correctionMatrix * overallRotation;
                    overallScaling = noScale ? overallScaling : overallScaling * scalingFactor;
                    maxIteration++;
                    error = pointPair.Sum(r => r.ResidualError.Length());
                }

                _rotations[l] = overallRotation;
                _scalingFactors[l] = overallScaling;
            }
        }

        /// <summary>
        /// Returns null for one point. Otherwise it gives one entry per pair, pairing the stored
        /// rotation and scale with the original, uncorrected points.
        /// </summary>
        internal List<IMULineStatistics> GetStatistics()
        {
            if (_coordinates.Count == 1)
            {
                return null;
            }

            var statList = new List<IMULineStatistics>();

            for (var i = 0; i < _scalingFactors.Length; i++)
            {
                statList.Add(new IMULineStatistics(_rotations[i], _scalingFactors[i], new[] {_originalPoints[i], _originalPoints[i+1]}));
            }

            return statList;
        }

        /// <summary>
        /// Requires data ordered by timestamp, since the pair index moves forward at most one step
        /// per point. Rotation starts with pair 0. Once a point passes reference point k (k not the
        /// last), pair k's rotation is multiplied on the left and a new odometer start is recorded.
        /// Positions are set to Undefined, so callers must rebuild them from the rotated data.
        /// </summary>
        internal static void TransformData(List<TrolleyIMUDataPoint> data, FixPointGrid grid)
        {
            if (grid._coordinates.Count < 2)
            {
                return;
            }

            var index = 1;
            var rotation = grid._rotations[index - 1];
            var startOdometer = new List<double>();
            var odoOfLastIndex = double.NaN;
            
            foreach (var point in data)
            {
                if (point.TimeStamp > grid._coordinates[index].IMUData.TimeStamp && index != grid._coordinates.Count - 1)
                {
                    rotation = grid._rotations[index] * rotation;
                    odoOfLastIndex = double.NaN;
                    index++;
                }

                // The first point of each section records its odometer, scaled by the earlier
                // sections, as that section's start.
                if (double.IsNaN(odoOfLastIndex))
                {
                    odoOfLastIndex = grid.ScaleOdometer(startOdometer, point.ModifiedOdometer);
                    startOdometer.Add(odoOfLastIndex);
                }

                point.RotateCoordinates(rotation);
                point.ModifiedOdometer = grid.ScaleOdometer(startOdometer, point.ModifiedOdometer);
                point.Position = Point3D.Undefined;
            }
        }

        /// <summary>
        /// Applies each section's scale around its start in turn. With starts [100] and factor
        /// 1.02, 150 becomes 151. With starts [100, 151] and factors 1.02 and 0.99, 200 becomes
        /// 202, then 201.49.
        /// </summary>
        private double ScaleOdometer(List<double> startOdometer, double odometerValue)
        {
            var i = 0;

            foreach (var st in startOdometer)
            {
                odometerValue = _scalingFactors[i] * (odometerValue - st) + st;
                i++;
            }

            return odometerValue;
        }
        
        /// <summary>
        /// Entry k is built from point index's left rail inner edge and point k+1's. Entries before
        /// index are never read by LinearNPointCorrection.
        /// </summary>
        private static List<Vector3D> GetConnections(List<DistantReferencePoint> points, int index)
        {
            var connections = new List<Vector3D>();

            for (var i = 0; i < points.Count - 1; i++)
            {
                connections.Add(new Vector3D(points[index].GetIMULeftRailInnerEdge(), points[i + 1].GetIMULeftRailInnerEdge()));
            }
            
            return connections;
        }
    }
}
