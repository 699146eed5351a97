/*
 * Re-fits one scanner's three calibration angles so that a measured point, mapped through the
 * adjusted geometry, lands on a target point in the trolley system. The constructor fixes the
 * measurement in the scanner system using the original geometry and records the original scanner
 * plane normal. TryOptimize then runs a simplex search over the angles, scoring each candidate on
 * a cloned geometry. The score is the squared point residual plus a penalty on any change in the
 * plane normal's Z component. A fit is rejected when the search returns nothing or any angle moves
 * by more than three degrees.
 */
using System;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Simplex = Brimeto.Rw.Core.Optimization.SimplexMinimizer.Simplex;

namespace Brimeto.Rw.GedoScan2.Core.FixDualScanGeometry
{
    public sealed class DeviceCalibrationAnglesMinimizer
    {
        public const double MaximumAngleChangeDegree = 3;

        private readonly ScanGeometry _scanGeometry;
        private readonly int _deviceId;
        private readonly Point3D _targetScanPointTrolleySystem;
        private readonly Vector3D _originalScannerPlaneNormal;
        private readonly Point3D _actualMeasuredLaserScannerSystem;

        public DeviceCalibrationAnglesMinimizer(ScanGeometry scanGeometry, int deviceId, Point3D actualScanPointTrolleySystem, Point3D targetScanPointTrolleySystem)
        {
            _scanGeometry = scanGeometry ?? throw new ArgumentNullException(nameof(scanGeometry));
            _deviceId = deviceId;
            _targetScanPointTrolleySystem = targetScanPointTrolleySystem;
            _originalScannerPlaneNormal = scanGeometry.ComputeRelativeScannerPlane(deviceId).NormalVector;
            // This scanner-system point is fixed with the original calibration and never changes,
            // so during the search only the inverse transform varies.
            _actualMeasuredLaserScannerSystem = scanGeometry.ForwardTransform(false, deviceId) * actualScanPointTrolleySystem;
            // FinalResidual stays Undefined and FinalScannerPlaneDeltaZ stays NaN until
            // TryOptimize succeeds.
            InitialResidual = CalculatePointResidual(_scanGeometry);
            FinalResidual = Vector3D.Undefined;
            FinalScannerPlaneDeltaZ = double.NaN;
        }

        public Vector3D InitialResidual { get; }
        public Vector3D FinalResidual { get; private set; }
        public double FinalScannerPlaneDeltaZ { get; private set; }
        
        public bool TryOptimize(out ScanGeometryDevice? result)
        {
            var originalCalibrationAngles = GetOriginalCalibrationAngles();
            double initialDelta = GetInitialDeltaForCalibrationAngles();
            // The initial step is the angle between the actual and target points, seen from the
            // trolley origin, so a larger starting mismatch opens a wider search; a null return
            // means the search found no result.
            var finalCalibrationAngles = Simplex.Minimize(originalCalibrationAngles, initialDelta, Evaluate, 1e-15, 100000);
            if (finalCalibrationAngles == null)
            {
                result = null;
                return false;
            }
            
            var angleChanges = (originalCalibrationAngles - finalCalibrationAngles).Select(Math.Abs);
            // Takes the largest absolute change among the three angles, in radians. Changes of
            // 0.01, 0.06 and 0.02 rad give 0.06 rad, about 3.44 degrees, which exceeds the limit
            // and rejects the fit.
            var angleChange = Angle.FromRad(angleChanges.Max());
            if (angleChange.Deg > MaximumAngleChangeDegree)
            {
                result = null;
                return false;
            }

            // Rebuilds the winning geometry once more to report the final residual and plane drift
            // and to supply the returned device.
            var modified = GetModifiedClone(finalCalibrationAngles);
            FinalResidual = CalculatePointResidual(modified);
            FinalScannerPlaneDeltaZ = CalculatePlaneNormal(modified).Z - _originalScannerPlaneNormal.Z;
            result = modified[_deviceId];
            return true;
        }

        Vector GetOriginalCalibrationAngles()
        {
            var device = _scanGeometry[_deviceId];
            return new Vector(device.ScannerCalibrationX, device.ScannerCalibrationY, device.ScannerCalibrationZ);
        }

        double GetInitialDeltaForCalibrationAngles()
        {
            var actual = _scanGeometry.InverseTransform(false, _deviceId) * _actualMeasuredLaserScannerSystem;
            var target = _targetScanPointTrolleySystem;
            return Vector3D.Angle((Vector3D)actual, (Vector3D)target);
        }

        double Evaluate(Vector calibrationAngles)
        {
            // Adds the squared residual length to the squared change in the plane normal's Z,
            // which penalizes tilting the scanner plane to absorb the error. A residual of
            // (0.003,0,0.004) with a Z shift of 0.01 scores 0.000025 + 0.0001 = 0.000125.
            var scanGeometry = GetModifiedClone(calibrationAngles);
            double residual = CalculatePointResidual(scanGeometry).SquaredLength();
            double planeDelta = CalculatePlaneNormal(scanGeometry).Z - _originalScannerPlaneNormal.Z;
            double planePenalty = planeDelta * planeDelta;
            return residual + planePenalty;
        }

        ScanGeometry GetModifiedClone(Vector calibrationAngles)
        {
            var clone = _scanGeometry.Clone(true);
            var device = clone[_deviceId];
            device.ScannerCalibrationX = calibrationAngles[0];
            device.ScannerCalibrationY = calibrationAngles[1];
            device.ScannerCalibrationZ = calibrationAngles[2];
            // Every candidate is stamped with the current time, so the returned device carries the
            // time of the final rebuild in TryOptimize.
            device.ScannerCalibrationDate = DateTime.Now;
            return clone;
        }
        
        Vector3D CalculatePointResidual(ScanGeometry geo)
        {
            var actual = geo.InverseTransform(false, _deviceId) * _actualMeasuredLaserScannerSystem;
            var target = _targetScanPointTrolleySystem;
            // The residual is the vector between the actual point, mapped through geo, and the
            // fixed target.
            return new Vector3D(actual, target);
        }

        Vector3D CalculatePlaneNormal(ScanGeometry geo)
        {
            var scannerPlane = geo.ComputeRelativeScannerPlane(_deviceId);
            return scannerPlane.NormalVector;
        }
    }
}
