/*
 * Chains several measurement lines into one trajectory using their start and stop points. The
 * constructor keeps only those points and, for each start point that follows a stop point, derives
 * a rotation and two odometer offsets that join it to that stop. ApplyCorrections then rotates and
 * shifts each line by the joins of all lines before it.
 */
namespace Brimeto.Rw.Core.Devices.IMU.Legacy.Internal {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Processing;
    using Rw.Core.IMU.Models.Measurements;
    using Rw.Core.VectorMath;

    /// <summary>
    /// Helper class to solve problems should there be missing points in the doubled points (start-end).
    /// </summary>
    internal class RelativeTrajectory {
        #region members
        /// <summary>
        /// Start and stop points in input order. ApplyCorrections reads index 2 * (i + 1) as the
        /// start of line i + 1, so the list is expected to alternate start and stop per line.
        /// </summary>
        private readonly List<MeasuredImuPoint> _points;
        /// <summary>
        /// Keyed by the point number of the joining start point; both offset dictionaries use the
        /// same keys.
        /// </summary>
        private readonly Dictionary<string, Matrix3D> _rotations;

        private readonly Dictionary<string, double> _odometerOffsetsUnmodified;
        private readonly Dictionary<string, double> _odometerOffsetsModified;

        #endregion

        /// <summary>
        /// Source constructor to initialize the fields with the given values
        /// </summary>
        /// <param name="startEndPoints">the measured points, of which the start and stop points are used.</param>
        public RelativeTrajectory(IEnumerable<MeasuredImuPoint> startEndPoints) {
            _odometerOffsetsUnmodified = new Dictionary<string, double>();
            _odometerOffsetsModified = new Dictionary<string, double>();
            _points = startEndPoints.Where(p => p.Type == MeasurementPointType.StartPoint || p.Type == MeasurementPointType.StopPoint).ToList();
            _rotations = new Dictionary<string, Matrix3D>();
            GetRotations();
        }

        #region interface

        /// <summary>
        /// apply the rotations to the considered dataset
        /// </summary>
        /// <param name="dataList">the data of the consecutive measurement lines.</param>
        public void ApplyCorrections(List<List<TrolleyIMUDataPoint>> dataList) {
            if (!_rotations.Any() || dataList == null)
                return;

            Matrix3D rotation = Matrix3D.Identity;
            double odoUnmodifiedOffset = 0;
            double odoModifiedOffset = 0;

            for (int i = 0; i < dataList.Count; i++) {
                foreach (TrolleyIMUDataPoint d in dataList[i]) {
                    d.RotateCoordinates(rotation);
                    d.ModifiedOdometer += odoModifiedOffset;
                    d.UnmodifiedOdometer += odoUnmodifiedOffset;
                }

                // No join is composed after the last line.
                if (i >= dataList.Count - 1) continue;
                rotation *= _rotations[_points[2 * (i + 1)].PointNo];
                odoUnmodifiedOffset += _odometerOffsetsUnmodified[_points[2 * (i + 1)].PointNo];
                odoModifiedOffset += _odometerOffsetsModified[_points[2 * (i + 1)].PointNo];
            }
        }

        #endregion

        #region private functions

        /// <summary>
        /// estimate the rotation needed to connect 2 points, with an angular error check inbetween.
        /// </summary>
        private void GetRotations() {
            MeasuredImuPoint stop = null;
            foreach (MeasuredImuPoint p in _points) {
                // A start point is joined to the most recent stop. A start point before any stop
                // gets no entry.
                if (p.Type == MeasurementPointType.StopPoint) {
                    stop = p;
                    continue;
                }
                if (stop == null) continue;

                if (_rotations.ContainsKey(p.PointNo))
                    throw new System.IO.InvalidDataException("Point duplication error maybe one line is repeated");

                double alpha = stop.DirectionForward.Angle(p.DirectionForward);
                // 0.17 rad is about 9.7°; a larger heading jump across a join is rejected.
                if (alpha > 0.17) {
                    throw new System.IO.InvalidDataException(String.Format(
                        System.Globalization.NumberFormatInfo.InvariantInfo, "Detected an angular shift of {0}° between the points {1} and {2}",
                        alpha * 180 / Math.PI, stop.PointNo, p.PointNo));
                }

                Matrix3D rotation = IMUDataSynchronization.GetRotationFromConnection(p.DirectionForward, stop.DirectionForward);
                _rotations.Add(p.PointNo, rotation);

                // The offsets are stop minus start, so adding them lets the next line continue
                // from the stop's odometer.
                _odometerOffsetsUnmodified.Add(p.PointNo, stop.Odometer - p.Odometer);
                _odometerOffsetsModified.Add(p.PointNo, stop.IMUData.ModifiedOdometer - p.IMUData.ModifiedOdometer);
            }
        }

        #endregion
    }
}
