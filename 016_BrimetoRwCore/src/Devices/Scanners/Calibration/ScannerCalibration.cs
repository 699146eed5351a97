/*
 * Collects surveyed reference points paired with the scanner's measurements of them, grouped by
 * point id, and fits a rotation and translation that map the measured coordinates onto the
 * reference ones. AddMeasurementPoint fills the groups. TryCalibrate then requires at least three
 * ids with equal sample counts above one. It records the error before fitting, runs the SVD-based
 * fit in ComputeRigidMotion, records the error after, and writes the result into a cloned scan
 * geometry. Status and the result properties only carry fitted values after TryCalibrate, and
 * ToString summarises either the angles or the state of the collected data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Brimeto.Rw.Core.Devices.Scanners.Calibration;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Projections;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Devices.Scanners.Calibration
{
    public class ScannerCalibration
    {
        /// <summary>
        /// Flips the sign of the third axis. Placed between the SVD factors, it turns a reflection
        /// into a proper rotation when the plain product has a negative determinant.
        /// </summary>
        private static readonly Matrix3D InvertLastCol = new Matrix3D(
                1, 0, 0,
                0, 1, 0,
                0, 0, -1);

        /// <summary>
        /// Deep clone of the input geometry that receives the fitted calibration, so the geometry
        /// passed in is not the one written to; it is exposed only once Status is Valid.
        /// </summary>
        private readonly ScanGeometry _calibratedScanGeometry;
        /// <summary>
        /// Track of the first sample added; tracks of later samples never replace it.
        /// </summary>
        private BSplineTrack _firstTrack;

        public ScannerCalibration(ScanGeometry scanGeometry, int deviceId)
        {
            if (scanGeometry == null)
            {
                throw new ArgumentNullException(nameof(scanGeometry));
            }
            // The device must be one of the geometry's devices, because its config name and
            // transforms are looked up by id.
            if (scanGeometry.Devices.All(a => a.DeviceId != deviceId))
            {
                throw new ArgumentOutOfRangeException(nameof(deviceId));
            }

            ScanGeometry = scanGeometry;
            DeviceId = deviceId;
            ConfigName = scanGeometry[deviceId].ConfigName;
            _calibratedScanGeometry = scanGeometry.Clone(true);
            CalibrationData = new Dictionary<string, List<ScannerCalibrationPoint>>();
            // Until TryCalibrate runs, rotation and translation stay undefined and
            // CalibratedScanGeometry returns the input geometry.
            Status = ScannerCalibrationResult.NotCalculated;
            Rotation = Matrix3D.Undefined;
            SystemTranslation = Vector3D.Undefined;
        }

        public int DeviceId { get; }

        public string ConfigName { get; }

        /// <summary>
        /// Builds the sample first, and that step projects the reference point and throws
        /// InvalidOperationException if this fails, so a failed sample is never stored. Samples
        /// with the same ptno share one list, and there is one list per reference point.
        /// </summary>
        public void AddMeasurementPoint(string measurement, string ptno, Point3D refPoint, BSplineTrack track, ScanGeometry scanGeometry, Point3D measuredPoint)
        {
            var point = new ScannerCalibrationPoint(measurement, ptno, refPoint, track, scanGeometry, this.DeviceId, measuredPoint);
            List<ScannerCalibrationPoint> pointList;
            if (!CalibrationData.TryGetValue(ptno, out pointList))
            {
                pointList = new List<ScannerCalibrationPoint>();
                CalibrationData.Add(ptno, pointList);
            }
            pointList.Add(point);

            if (_firstTrack == null)
            {
                _firstTrack = track;
            }
        }

        public ScanGeometry ScanGeometry { get; }

        public Dictionary<string, List<ScannerCalibrationPoint>> CalibrationData { get; }

        /// <summary>
        /// Direction output of the first track's local reference spline at parameter 0; it is
        /// Undefined until a sample has been added.
        /// </summary>
        public Vector3D FirstTrackDirection
        {
            get
            {
                if (_firstTrack == null)
                {
                    return Vector3D.Undefined;
                }

                Vector3D direction;
                this._firstTrack.LocalTrack.ReferenceSpline.EvaluateAtParametric(0, out direction);
                return direction;
            }
        }

        public int ReferencePointCount
        {
            get { return CalibrationData.Count; }
        }

        /// <summary>
        /// True only when every reference point has the same number of samples and that number is
        /// at least two. Counts {A:3, B:3, C:3} give one distinct count of 3 and pass. {A:1, B:1}
        /// fails because 1 is not above 1, and {A:2, B:3} fails with two distinct counts.
        /// </summary>
        public bool IsCalibrationDataHomogeneous
        {
            get
            {
                if (ReferencePointCount == 0)
                {
                    return false;
                }
                var distinctCounts = CalibrationData.Select(s => s.Value.Count).Distinct().ToArray();
                return distinctCounts.Length == 1 && distinctCounts[0] > 1;
            }
        }

        public ScannerCalibrationResult Status { get; private set; }

        public bool IsValid
        {
            get { return Status == ScannerCalibrationResult.Valid; }
        }

        public Vector3D ErrorBefore { get; private set; }

        public Matrix3D Rotation { get; private set; }

        public Vector3D SystemTranslation { get; private set; }

        /// <summary>
        /// Each of these re-derives XZY Euler angles from Rotation on every read, with index 0, 1
        /// and 2 giving the X, Y and Z angle.
        /// </summary>
        public double RotationX
        {
            get { return Rotation.EulerAnglesFromRotationMatrixXzy()[0]; }
        }

        public double RotationY
        {
            get { return Rotation.EulerAnglesFromRotationMatrixXzy()[1]; }
        }

        public double RotationZ
        {
            get { return Rotation.EulerAnglesFromRotationMatrixXzy()[2]; }
        }

        public Vector3D ErrorAfter { get; private set; }

        /// <summary>
        /// Falls back to the input geometry unless the last TryCalibrate succeeded.
        /// </summary>
        public ScanGeometry CalibratedScanGeometry
        {
            get
            {
                if (!IsValid)
                {
                    return ScanGeometry;
                }

                return _calibratedScanGeometry;
            }
        }

        public double ErrorBeforeX
        {
            get { return ErrorBefore.X; }
        }

        public double ErrorBeforeY
        {
            get { return ErrorBefore.Y; }
        }

        public double ErrorBeforeZ
        {
            get { return ErrorBefore.Z; }
        }

        public double ErrorAfterX
        {
            get { return ErrorAfter.X; }
        }

        public double ErrorAfterY
        {
            get { return ErrorAfter.Y; }
        }

        public double ErrorAfterZ
        {
            get { return ErrorAfter.Z; }
        }

        public double SystemTranslationX
        {
            get { return SystemTranslation.X; }
        }

        public double SystemTranslationY
        {
            get { return SystemTranslation.Y; }
        }

        public double SystemTranslationZ
        {
            get { return SystemTranslation.Z; }
        }

        public bool TryCalibrate()
        {
            // Mean absolute residual per axis in the trolley system before any calibration; it is
            // computed even when the checks below fail.
            ErrorBefore = ComputeError(false, false);

            // Reset to identity, zero offset and zero error, so a failed attempt does not leave an
            // earlier fit in place.
            Rotation = Matrix3D.Identity;
            SystemTranslation = new Vector3D(0.0, 0.0, 0.0);
            ErrorAfter = new Vector3D();

            // At least three distinct reference point ids are required, however many samples each
            // id has.
            if (this.ReferencePointCount < 3)
            {
                Status = ScannerCalibrationResult.NotEnoughReferencePoints;
                return false;
            }

            if (this.IsCalibrationDataHomogeneous == false)
            {
                Status = ScannerCalibrationResult.HeteregenousReferencePointCount;
                return false;
            }

            // Every sample of every point enters the fit with equal weight, in scanner-system
            // coordinates.
            var matches = this.CalibrationData.Values.SelectMany(s => s)
                    .Select(s => new Match3D(s.RelativeReferencePoint, s.RelativeMeasuredPoint))
                    .ToArray();

            Vector3D translation;
            this.Rotation = ComputeRigidMotion(matches, out translation);
            // The fitted translation is in scanner coordinates, and the device's inverse transform
            // rotation expresses it in the trolley system.
            this.SystemTranslation = this.ScanGeometry.InverseTransform(false, this.DeviceId).Transformation * translation;

            this.Status = ScannerCalibrationResult.Valid;
            // Uses the Rotation fitted above and maps the points back to the trolley system, so it
            // compares directly with ErrorBefore.
            this.ErrorAfter = this.ComputeError(true, false);

            // use the calibrated ScanGeometry so we don't overwrite previous calibration values (e.g. RoterOffsetZ)
            {
                var scanGeometryDevice = this.ScanGeometry[this.DeviceId];
                var calibratedScanGeometryDevice = this._calibratedScanGeometry[this.DeviceId];

                // do not simply overwrite (i.e. Clone()) the calibrations into the reference scan geometry
                calibratedScanGeometryDevice.ScannerCalibrationX = scanGeometryDevice.ScannerCalibrationX;
                calibratedScanGeometryDevice.ScannerCalibrationY = scanGeometryDevice.ScannerCalibrationY;
                calibratedScanGeometryDevice.ScannerCalibrationZ = scanGeometryDevice.ScannerCalibrationZ;
            }
            // Applies this instance's fit to the clone's device, starting from the reference
            // calibration values copied just above, so repeated calls start from the same values.
            this._calibratedScanGeometry.ApplyScannerCalibrationForDevice(this);

            return true;
        }

        /// <summary>
        /// Lazily lists the orientations seen in the samples. A sample whose device has a config
        /// name contributes the name; otherwise it contributes the mechanical plus intrinsic Z
        /// angle of its geometry plus π/2, so 0 and 0 give π/2 before formatting. Exact duplicates
        /// collapse in the sets, and angles come first in descending order, then names in
        /// descending order.
        /// </summary>
        public IEnumerable<string> EnumerateUserOrientations(Func<double, string> angleFormatter)
        {
            var mechanicalAngles = new HashSet<double>();
            var configs = new HashSet<string>();

            // combine reference scan geometry
            foreach (var point in this.CalibrationData.SelectMany(s => s.Value))
            {
                var scanGeometry = point.ScanGeometry;

                var config = scanGeometry[point.ScannerDeviceId].ConfigName;
                if (config != null)
                {
                    configs.Add(config);
                    // A named config takes precedence, and that sample's angle is not collected.
                    continue;
                }

                var angle = scanGeometry.ScannerMechanicalAngleZ + scanGeometry.ScannerIntrinsicAngleZ;
                mechanicalAngles.Add(angle + Math.PI/2);
            }

            foreach (var angle in mechanicalAngles.OrderByDescending(o => o))
            {
                yield return angleFormatter(angle);
            }
            foreach (var config in configs.OrderByDescending(o => o))
            {
                yield return config;
            }
        }

        public override string ToString()
        {
            // Angles are shown in degrees with an explicit sign and three decimals, so a RotationX
            // of 0.01 rad prints as rx+0.573°.
            if (this.Status == ScannerCalibrationResult.Valid)
            {
                return string.Format(CultureInfo.InvariantCulture,
                                     "rx{0:+0.000;-0.000}° ry{1:+0.000;-0.000}° rz{2:+0.000;-0.000}°",
                                     this.RotationX * 180 / Math.PI,
                                     this.RotationY * 180 / Math.PI,
                                     this.RotationZ * 180 / Math.PI);
            }

            if (this.ReferencePointCount == 0)
            {
                return "empty";
            }

            // Reached for homogeneous data that is not Valid, for example before TryCalibrate or
            // with fewer than three points.
            if (this.IsCalibrationDataHomogeneous)
            {
                var samples = this.CalibrationData.First().Value.Count;
                var points = this.CalibrationData.Keys.ToArray();
                return string.Format("'{0}' {1} entries each for [{2}]", this.ConfigName, samples, string.Join(", ", points));
            }

            // Uneven counts are listed smallest first, so undersampled points lead, as in bad! 'B'
            // n=1, 'A' n=3.
            var sb = new StringBuilder("bad! ");
            var first = true;
            foreach (var list in this.CalibrationData.OrderBy(o => o.Value.Count))
            {
                if (!first)
                {
                    sb.Append(", ");
                }
                sb.AppendFormat(CultureInfo.InvariantCulture, "'{0}' n={1}", list.Key, list.Value.Count);
                first = false;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fits the rotation from the SVD of the average cross-correlation of centroid-centred
        /// measured and reference coordinates, then derives the translation from the centroids. Returns the
        /// rotation and hands out the translation.
        /// </summary>
        private static Matrix3D ComputeRigidMotion(Match3D[] matches, out Vector3D translation)
        {
            var n = matches.Length;

            var centroidMeas_Po = new Point3D();
            var centroidRef_Pn = new Point3D();
            for (int i = 0; i < n; i++)
            {
                var match = matches[i];
                centroidMeas_Po += match.MeasPoint/n;
                centroidRef_Pn += match.RefPoint/n;
            }

            // compute the cross-correlation matrix of measured and reference points
            var c11 = 0.0;
            var c12 = 0.0;
            var c13 = 0.0;
            var c21 = 0.0;
            var c22 = 0.0;
            var c23 = 0.0;
            var c31 = 0.0;
            var c32 = 0.0;
            var c33 = 0.0;
            for (int i = 0; i < n; i++)
            {
                var match = matches[i];
                var rp = match.MeasPoint - centroidMeas_Po;
                var rr = match.RefPoint - centroidRef_Pn;

                // Entry (i, j) averages centred measured coordinate i times centred reference
                // coordinate j over all matches. TryCalibrate only calls this with at least six matches (three ids
                // with two samples each), so n is never zero here.
                c11 += (rp.X) * (rr.X) / n;
                c12 += (rp.X) * (rr.Y) / n;
                c13 += (rp.X) * (rr.Z) / n;
                c21 += (rp.Y) * (rr.X) / n;
                c22 += (rp.Y) * (rr.Y) / n;
                c23 += (rp.Y) * (rr.Z) / n;
                c31 += (rp.Z) * (rr.X) / n;
                c32 += (rp.Z) * (rr.Y) / n;
                c33 += (rp.Z) * (rr.Z) / n;
            }

            var svd = new SVD(new[]
            {
                new[] { c11, c12, c13 },
                new[] { c21, c22, c23 },
                new[] { c31, c32, c33 }
            });

            // The rotation candidate is V times U transposed from the decomposition.
            var pa = new Matrix3D(svd.V);
            var pb = new Matrix3D(svd.U).Transpose();
            Matrix3D rigid = pa*pb;

            // A negative determinant means the product is a reflection, and flipping the third
            // singular direction yields a proper rotation instead.
            if (rigid.Determinant() < 0)
            {
                rigid = pa*InvertLastCol*pb;
            }

            // Maps the rotated measured centroid onto the reference centroid. With an identity
            // rotation, a reference centroid (0.5, 0, 0) and a measured centroid (0.2, 0, 0) give
            // a translation of (0.3, 0, 0).
            translation = centroidRef_Pn - rigid*centroidMeas_Po;
            
            return rigid;
        }

        /// <summary>
        /// Per-axis average of the trolley-system residuals over all samples, either as mean
        /// absolute value or as root mean square. With applyCalibration the measured points are
        /// first turned by Rotation; otherwise the raw residual is used. No samples give a zero
        /// vector.
        /// </summary>
        internal Vector3D ComputeError(bool applyCalibration, bool rootMeanSquared)
        {
            var list = this.CalibrationData.SelectMany(s => s.Value).ToArray();
            var n = list.Length;
            if (n == 0)
            {
                return new Vector3D();
            }

            var errorX = 0.0;
            var errorY = 0.0;
            var errorZ = 0.0;
            foreach (var scannerCalibrationPoint in list)
            {
                var res = applyCalibration
                        ? scannerCalibrationPoint.ResidualEstimate(true, this.Rotation)
                        : scannerCalibrationPoint.Residual(true);

                // X residuals of 0.003 and -0.001 give 0.002 as a mean absolute value, and
                // sqrt((0.000009 + 0.000001) / 2) ≈ 0.00224 as RMS.
                if (rootMeanSquared)
                {
                    errorX += res.X*res.X/n;
                    errorY += res.Y*res.Y/n;
                    errorZ += res.Z*res.Z/n;
                }
                else
                {
                    errorX += Math.Abs(res.X)/n;
                    errorY += Math.Abs(res.Y)/n;
                    errorZ += Math.Abs(res.Z)/n;
                }
            }

            if (rootMeanSquared)
            {
                // A sum that is not positive, including NaN, reports 0 instead of being passed to
                // Math.Sqrt.
                errorX = errorX > 0 ? Math.Sqrt(errorX) : 0;
                errorY = errorY > 0 ? Math.Sqrt(errorY) : 0;
                errorZ = errorZ > 0 ? Math.Sqrt(errorZ) : 0;
            }

            return new Vector3D(errorX, errorY, errorZ);
        }
    }
}
