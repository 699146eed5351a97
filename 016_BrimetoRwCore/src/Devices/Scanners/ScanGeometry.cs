/*
 * Holds the full mounting description of a laser scanner on a trolley and turns it into 3D
 * transforms between each scanner device's frame and the trolley frame. The inverse chain adds up
 * the trolley offset for the tower position, the tower-base offset, a tower rotation about Y and
 * Z, the joint length along Z and the device offset. The device's own angles, its calibration
 * angles and the mechanical and intrinsic Z angles are folded into the scanner rotation.
 * Calibrations from another geometry are added onto matching active devices and stored
 * configurations, which are matched by device id and config name. A value hash over the geometric
 * and scan fields is stamped at serialization so Validate can later detect edits. Equality,
 * similarity and cloning each cover a different subset of the fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Brimeto.Rw.Core.Devices.Scanners.Calibration;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Devices.Scanners
{
    /// <summary>
    ///   Specifies the scan geometry: The rotation of the scanner towre arround the magnet fixtures (if applicable)
    ///   and the rotations of the scanner device/s.
    /// </summary>
	[DataContract(Namespace = "urn:Brimeto.Rw.Core")]
    [PublicAPI]
    public sealed class ScanGeometry : IEquatable<ScanGeometry>, ICloneable
    {
        /// <summary>
        ///   constant to define the tolerance for a perpendicular scan
        /// </summary>
        private const double PerpendicularScanAngleTolerance = (3.0d * Math.PI) / 180.0d;

        /// <summary>
        /// Backing field for Devices collection.
        /// </summary>
        [DataMember(Name = "Devices")]
        private ScanGeometryDevice[] _devices;

        /// <summary>
        ///   Creates an instance of <see cref="ScanGeometry" /> with no device specified. This constructor is deprecated.
        /// </summary>
        [Obsolete("Call ctor overload with number of devices")]
        public ScanGeometry()
        {
            // Fix for (measure) scans without devices
            Devices = new[] { new ScanGeometryDevice() };
        }

        /// <summary>
        ///   Creates an instance of <see cref="ScanGeometry" />, specifying the <paramref name="devices" />.
        ///   The number of devices is important when performing calculations.
        /// </summary>
        /// <param name="devices"></param>
        public ScanGeometry(params ScanGeometryDevice[] devices)
        {
            // Rejects a null or empty array and any null element with a message-less
            // ArgumentException, so a geometry built here always has at least one device, which
            // the indexer, ScannerType and Clone depend on.
            if (devices == null || devices.Length == 0 || devices.Any(_ => _ == null))
                throw new ArgumentException();
            // The setter copies the array, so later changes to the caller's array do not reach
            // this instance; the device objects themselves are shared, not copied.
            Devices = devices;
        }

        /// <summary>
        /// Creates a <see cref="ScanGeometry"/> configured for the passed <paramref name="scannerType"/>.
        /// </summary>
        /// <param name="scannerType"></param>
        /// <returns></returns>
        public static ScanGeometry FromTemplate(ScannerType scannerType)
        {
            // Delegates to preset geometries per scanner type; any type without a preset, Unknown
            // included, throws NotSupportedException carrying the type's name.
            switch (scannerType)
            {
                case ScannerType.BrimetoTX8:
                    return ScanGeometryTemplates.ForTx8();
                case ScannerType.Velnonor:
                    return ScanGeometryTemplates.ForVelnonor();
                case ScannerType.BrimetoGX50:
                    return ScanGeometryTemplates.ForGx50();
                default:
                    throw new NotSupportedException(scannerType.ToString());
            }
        }

		/// <summary>
        ///   the creation date (as it was saved)
        /// </summary>
		[DataMember(Name = "FileCreationDate")]
        public DateTime FileCreationDate { get; set; }

        /// <summary>
        /// The stored hash code.
        /// </summary>
		[DataMember(Name = "StoredHashCode")]
        public int StoredHashCode { get; set; }

        /// <summary>
        ///   Gets the number of devices.
        /// </summary>
		[IgnoreDataMember]
		public int NumberOfDevices
        {
            // Reads the backing array directly, so it yields 0 instead of throwing when
            // deserialization or an assignment left the array null.
            [DebuggerStepThrough]
            get { return _devices?.Length ?? 0; }
        }

		/// <summary>
        /// Gets or sets the <see cref="ScanGeometryDevice"/>s defined.
        /// </summary>
        public IEnumerable<ScanGeometryDevice> Devices
        {
			// Returns the stored array as a sequence; its order is the device order that Equals,
			// GetHashCode and IsSimilarTo compare position by position.
			[DebuggerStepThrough]
			get { return _devices; }

			// Materializes any sequence into a fresh array, so a lazy query is evaluated once
			// here; assigning null clears the devices and makes NumberOfDevices 0.
			[DebuggerStepThrough]
			set { _devices = value != null ? value.ToArray() : null; }
        }

        /// <summary>
        /// Gets a <see cref="ScanGeometryDevice"/> by <paramref name="id"/>.
        /// </summary>
        [IgnoreDataMember]
		public ScanGeometryDevice this[int id]
		{
			// Looks a device up by DeviceId, not by position: with ids 0 and 2, this[2] returns
			// the second device and this[1] throws IndexOutOfRangeException with the text "1".
			get
			{
				// SingleOrDefault throws InvalidOperationException when two devices share the id,
				// so ids must be unique within Devices for every transform to work.
				var result = Devices.SingleOrDefault(f => f.DeviceId == id);
				if (result != null)
					return result;
				throw new IndexOutOfRangeException(id.ToString());
			}
		}

        /// <summary>
        /// Gets the <see cref="ScannerType"/>. If no device is defined, it returns <see cref="ScannerType.Unknown"/>.
        /// </summary>
		[IgnoreDataMember]
		public ScannerType ScannerType => _devices != null && _devices.Length > 0 ? _devices[0].ScannerType : ScannerType.Unknown;

		/// <summary>
        ///   the position of the tower on the trolley
        /// </summary>
		[DataMember(Name = "TowerPositionOnTrolley")]
        public TowerPosition TowerPositionOnTrolley { get; set; }

        /// <summary>
        ///   this is the distance along the local 'Directory'-direction (in 10-micron-units). Not meaningful when tower is mounted on fixed side (see <see cref="TowerPositionOnTrolley" />)
        /// </summary>
		[DataMember(Name = "TowerDq")]
        public double TowerDq { get; set; }

        /// <summary>
        ///   this is the distance along the local 'track'-direction (in 10-micron-units). Not meaningful when tower is mounted on fixed side (see <see cref="TowerPositionOnTrolley" />)
        /// </summary>
		[DataMember(Name = "TowerDs")]
        public double TowerDs { get; set; }

        /// <summary>
        ///   this is the height above rail plane (in 10-micron-units). Not meaningful when tower is mounted on fixed side (see <see cref="TowerPositionOnTrolley" />)
        /// </summary>
		[DataMember(Name = "TowerDh")]
        public double TowerDh { get; set; }

        /// <summary>
        /// this is the rotation of the tower (in rad). It is defined as a positive rotation around the device's local y-axis.
        /// Note: A tower could have more than one jointed segment (e.g. tower extension).
        /// </summary>
		[DataMember(Name = "TowerJointAngle")]
        public double TowerJointAngle { get; set; }

        /// <summary>
        /// this is the horizontal rotation of the tower (in rad). It is defined as a positive rotation around the device's local z-axis.
        /// Note: A tower could have more than one jointed segment (e.g. tower extension).
        /// </summary>
		[DataMember(Name = "TowerHorizontalRotationAngle")]
        public double TowerHorizontalRotationAngle { get; set; }

        /// <summary>
        /// The tower length (in Units).
        /// </summary>
		[DataMember(Name = "TowerJointLength")]
        public double TowerJointLength { get; set; }

        /// <summary>
        /// The identifier (serial number) of the trolley in use.
        /// </summary>
		[DataMember(Name = "TrolleySerialNo", EmitDefaultValue = false)]
        public string TrolleySerialNo { get; set; }

        /// <summary>
        /// Firmware version of the Trolley associated with this scan geometry
        /// </summary>
        [DataMember(Name = "TrolleyFirmwareVersion", EmitDefaultValue = false)]
        public string TrolleyFirmwareVersion { get; set; }

        /// <summary>
        /// Trolley offset used when the tower sits on the fixed side; with the Ds and Dh values
        /// below it forms the vector VecTrolleyFixedSide returns, which Validate requires to be
        /// non-zero.
        /// </summary>
        [DataMember(Name = "TrolleyFixedDq", EmitDefaultValue = false)]
        public double TrolleyFixedDq { get; set; }

        [DataMember(Name = "TrolleyFixedDs", EmitDefaultValue = false)]
        public double TrolleyFixedDs { get; set; }

        [DataMember(Name = "TrolleyFixedDh", EmitDefaultValue = false)]
        public double TrolleyFixedDh { get; set; }

        /// <summary>
        /// The semi trolley fixture adapter Distance in Dq-direction in coordinate space Dq,Ds,Dh of the trolley.
        /// </summary>
        [DataMember(Name = "TrolleyGaugeAdapterDq", EmitDefaultValue = false)]
        public double TrolleyGaugeAdapterDq { get; set; }

        /// <summary>
        /// The center trolley fixture Distance in Dq-direction in coordinate space Dq,Ds,Dh of the trolley.
        /// </summary>
        [DataMember(Name = "TrolleyCenterDq", EmitDefaultValue = false)]
        public double TrolleyCenterDq { get; set; }

		/// <summary>
        /// The center trolley fixture Distance in Ds-direction in coordinate space Dq,Ds,Dh of the trolley.
        /// </summary>
		[DataMember(Name = "TrolleyCenterDs", EmitDefaultValue = false)]
        public double TrolleyCenterDs { get; set; }

		/// <summary>
        /// The center trolley fixture Distance in Dh-direction in coordinate space Dq,Ds,Dh of the trolley.
        /// </summary>
		[DataMember(Name = "TrolleyCenterDh", EmitDefaultValue = false)]
        public double TrolleyCenterDh { get; set; }

		/// <summary>
        /// The name of the scan.
        /// </summary>
		[DataMember(Name = "ScanName", EmitDefaultValue = false)]
        public string ScanName { get; set; }

        /// <summary>
        /// The mode of the scan (in Brimeto UI: Range).
        /// </summary>
        [DataMember(Name = "ScanMode", EmitDefaultValue = false)]
        public string ScanMode { get; set; }

        /// <summary>
        /// The quality of the scan. This is usually not used.
        /// </summary>
		[DataMember(Name = "ScanQuality", EmitDefaultValue = false)]
        public string ScanQuality { get; set; }

        /// <summary>
        /// The orientation of the scan scan.
        /// </summary>
		[DataMember(Name = "ScanDirection", EmitDefaultValue = false)]
        public Direction ScanDirection { get; set; }

        /// <summary>
        ///   These are the mechanical fixed rotation angles of the scanner(including SOP) static calibration of the GX50
		///   It is specified in radian. MUST NOT BE NaN!
        /// </summary>
		[DataMember(Name = "ScannerMechanicalAngleZ", EmitDefaultValue = false)]
        public double ScannerMechanicalAngleZ { get; set; }

        /// <summary>
        ///   These are the intrinsic rotation angle of the scanner.
        ///   It is specified in radian. Inclined scan with theta values of -0.064 and -0.0787 rads were noted.
        /// </summary>
		[DataMember(Name = "ScannerIntrinsicAngleZ", EmitDefaultValue = false)]
        public double ScannerIntrinsicAngleZ { get; set; }

        /// <summary>
        /// These are the intrinsic calibration angles of the scanner. 
        /// This parameter is a correction angle obtained from calibration of the TX8 horizontal scanner axis in use.
        /// 
        /// For multi device legacy calibration data this value is set to NaN and the extended calibration is set 
        /// to each device.
        /// </summary>
		[DataMember(Name = "ScannerIntrinsicCalibrationZ", EmitDefaultValue = true)]
        public double ScannerIntrinsicCalibrationZ { get; set; }

        /// <summary>
        /// Stored switching configurations, matched to active devices by ConfigName. It is not a
        /// data member of the contract, yet it takes part in Validate, Equals, GetHashCode and
        /// Clone.
        /// </summary>
        [IgnoreDataMember]
        public ScanGeometryDevice[] Configurations { get; set; }

        /// <summary>
        ///   Validates the scan geometry.
        /// </summary>
        /// <returns></returns>
        public ScanGeometryState Validate()
        {
            // Both trolley vectors must be non-zero whatever the tower position; the center vector
            // is checked without the gauge adapter offset, so an adapter offset alone does not
            // count as center geometry.
            if (VecTrolleyCenter(false).SquaredLength() <= 0d || VecTrolleyFixedSide().SquaredLength() <= 0d)
                return ScanGeometryState.MissingTrolleyGeometry;
            // Must be rejected before any transform is built, because VecTrolley throws
            // NotSupportedException for Undefined.
            if (TowerPositionOnTrolley == TowerPosition.Undefined)
                return ScanGeometryState.UndefinedTowerPosition;
            // ScannerType is read from the first device only; a deserialized geometry without
            // devices gets a placeholder device of Unknown type and stops here.
            if (ScannerType == ScannerType.Unknown)
                return ScanGeometryState.UndefinedScannerType;
            if (_devices == null || _devices.Length == 0)
                return ScanGeometryState.MissingScanDevices;

            // Every device needs a non-zero offset vector from its own geometry, not just the
            // first one.
            if (Devices.Any(a => a.VecScanner().SquaredLength() <= 0d))
                return ScanGeometryState.MissingScanDeviceGeometry;

            // When configurations exist, each active device needs a configuration with the same
            // ConfigName that is value-equal to it; the first configuration with that name is
            // used, and a device with a null name matches a configuration with a null name.
            if (Configurations != null && Configurations.Length > 0)
            {
                foreach (var device in Devices)
                {
                    var c = Configurations.FirstOrDefault(_ => _.ConfigName == device.ConfigName);
                    if (c == null || !device.Equals(c))
                        return ScanGeometryState.InconsistentConfigurationSections;    
                }
            }

            // The hash comparison runs last, so a geometry with structural problems reports those
            // states rather than ModificationsDetected.
            return CheckForModifications() ? ScanGeometryState.ModificationsDetected : ScanGeometryState.Valid;
        }

        /// <summary>
        ///   Checks the scan geometry for modifications.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the current hash-code differs from the stored one (see <see cref="StoredHashCode" />), i.e.
        ///   modifications where detected; otherwise <c>false</c>.
        /// </returns>
        public bool CheckForModifications()
        {
            // Compares the current value hash with the one stamped by OnSerializing; a geometry
            // whose StoredHashCode was never set compares against the default 0.
            return GetHashCode() != StoredHashCode;
        }

        /// <summary>
        /// A scan counts as perpendicular only if both tower angles are exactly zero, the
        /// mechanical and intrinsic Z angles each stay below the 3° tolerance (about 0.0524 rad),
        /// and every device passes its own perpendicular-mounting check with that tolerance.
        /// </summary>
        public bool IsPerpendicularScan()
        {
            // Exact comparison: a tower angle of 1e-9 rad already rules out the perpendicular
            // case, unlike the scanner Z angles below, which get a tolerance.
            if (!TowerJointAngle.Equals(0d) || !TowerHorizontalRotationAngle.Equals(0d))
                return false;

            // check for zero intrinsic and rotation
            if (Math.Abs(ScannerIntrinsicAngleZ) >= PerpendicularScanAngleTolerance || Math.Abs(ScannerMechanicalAngleZ) >= PerpendicularScanAngleTolerance)
                return false;

            // An empty device list passes this check, since All is true for no elements.
            return Devices.All(a => a.IsPerpendicularMounting(PerpendicularScanAngleTolerance));
        }

        /// <summary>
        /// True exactly when the first check of IsPerpendicularScan fails, that is when either
        /// tower angle is not exactly zero.
        /// </summary>
        public bool HasCustomJointTower()
        {
            return !TowerJointAngle.Equals(0d) || !TowerHorizontalRotationAngle.Equals(0d);
        }

        /// <summary>
        ///   Gets a matrix for testing and debugging.
        /// </summary>
        /// <param name="includingIntrinsicRotation">
        ///  <c>true</c> if the intrinsic rotation should be integrated into the z-angle of the scanner horizontal axis rotation.
        /// </param>
        /// <param name="deviceId">
        ///   The device identifier.
        /// </param>
        /// <returns>
        ///   An AffineTransform3D.
        /// </returns>
        public AffineTransform3D ForwardTransform(bool includingIntrinsicRotation, int deviceId)
        {
            // Every offset is negated, so this chain runs in the opposite direction to
            // InverseTransform, from trolley coordinates into the frame of the given device.
            var vt = -VecTrolley();
            var vb = -VecTowerBase();
            // ForwardTowerRotation is the matrix inverse of InverseTowerRotation, and
            // ForwardScannerRotation is the inverse of InverseScannerRotation: same axes, negated
            // angles, reversed order.
            var rm = ForwardTowerRotation();
            var vj = -VecTowerJoint();
            // The indexer throws for an unknown device id before any transform is combined.
            var vs = -this[deviceId].VecScanner();
            var rs = ForwardScannerRotation(includingIntrinsicRotation, deviceId);

            // The trolley and tower-base offsets form the first factor, the tower rotation with
            // joint and device offsets the second, and the scanner rotation alone the third, the
            // reverse grouping of InverseTransform.
            var trafo = new AffineTransform3D(vt + vb);
            var trafo2 = new AffineTransform3D(rm, vj + vs);
            var trafo3 = new AffineTransform3D(rs);

            return trafo3 * trafo2 * trafo;
        }

        /// <summary>
        ///   Gets the transformation described by this scan geometry.
        /// </summary>
        /// <param name="includingIntrinsicRotation">
        ///   <c>true</c> if the intrinsic rotation should be integrated into the z-angle of the scanner horizontal axis rotation.
        /// </param>
        /// <param name="deviceId">
        ///   The device identifier.
        /// </param>
        /// <returns>
        ///   An AffineTransform3D.
        /// </returns>
        public AffineTransform3D InverseTransform(bool includingIntrinsicRotation, int deviceId)
        {
            // The scanner rotation is paired with the joint and device offsets and the tower
            // rotation with the tower-base and trolley offsets, mirroring ForwardTransform with
            // signs and angles flipped.
            var rim = InverseScannerRotation(includingIntrinsicRotation, deviceId);
            var vi = +this[deviceId].VecScanner();

            var rmi = InverseTowerRotation();
            var vj = +VecTowerJoint();
            var vb = +VecTowerBase();
            var vt = +VecTrolley();

            var trafo2 = new AffineTransform3D(rim, vj + vi);
            var trafo1 = new AffineTransform3D(rmi, vb + vt);
            return trafo1 * trafo2;
        }

        /// <summary>
        ///   Computes the scanner plane (its normal points to where the scanner is looking. Operator independent.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>
        ///   Plane3D.
        /// </returns>
        public Plane3D ComputeRelativeScannerPlane(int deviceId)
        {
            // Always includes the intrinsic rotation, so the plane uses the full horizontal Z
            // angle from GetHorizontalScannerRotationAngle.
            var iwt = InverseTransform(true, deviceId);
            var origin = new Point3D(0d, 0d, 0d);
            // The scanner origin mapped through the full transform gives a point on the plane,
            // while the normal comes from the local Y axis mapped through the linear part alone,
            // without the translation.
            var pp = iwt * origin;
            var vv = iwt.Transformation * Vector3D.YAxis;
            return new Plane3D(pp, vv);
        }

        /// <summary>
        ///   Gets the scan translation.
        /// </summary>
        /// <param name="deviceId">
        ///   The device identifier.
        /// </param>
        /// <returns>
        ///   A Vector3D.
        /// </returns>
        public Vector3D GetScanTranslation(int deviceId)
        {
            // The trolley part depends on TowerPositionOnTrolley, includes the gauge adapter
            // offset for the center position and throws for Undefined; no rotation is applied to
            // any of the four offsets.
            var vi = +this[deviceId].VecScanner();
            var vj = +VecTowerJoint();
            var vb = +VecTowerBase();
            var vt = +VecTrolley();
            return vi + vj + vb + vt;
        }

        /// <summary>
        /// Gets the scan rotation.
        /// </summary>
        /// <param name="includingIntrinsicRotation">
        ///   <c>true</c> if the intrinsic rotation should be integrated into the z-angle of the scanner horizontal axis rotation.
        /// </param>
        /// <param name="az">
        ///   The Z angle
        /// </param>
        /// <param name="ay">
        ///   The Y angle
        /// </param>
        /// <param name="ax">
        ///   The X angle
        /// </param>
        /// <param name="deviceId">
        ///   The device identifier.
        /// </param>
        public void GetScanRotation(bool includingIntrinsicRotation, out double az, out double ay, out double ax, int deviceId)
        {
            // simplifications for common cases (diagonal matrices around 0,0,0)
            var d = this[deviceId];
            // Shortcut when neither tower angle is set and the device is mounted perpendicular:
            // the angles are summed directly instead of being extracted from the inverse matrix.
            if (TowerJointAngle.Equals(0d) && (TowerHorizontalRotationAngle.Equals(0d) && d.IsPerpendicularMounting(PerpendicularScanAngleTolerance)))
            {
                ax = d.ScannerRotationX + d.ScannerCalibrationX;
                ay = d.ScannerRotationY + d.ScannerCalibrationY;
                // The mechanical Z angle and the device calibration Z both add onto the device's
                // own Z rotation.
                az = d.ScannerRotationZ + ScannerMechanicalAngleZ + d.ScannerCalibrationZ;

                // Example for a TX8 with intrinsic calibration NaN: device Z 0.01, mechanical 0, calibration
                // Z 0.002 and intrinsic 0.03 give az = 0.01 + 0.002 + 0.03 − 0.002 = 0.04, so the
                // device calibration Z drops out; a stored number instead is added on top of it.
                if (includingIntrinsicRotation)
                {
                    az += ScannerIntrinsicAngleZ;
                    az += double.IsNaN(ScannerIntrinsicCalibrationZ)
                        ? (ScannerType == ScannerType.BrimetoTX8 ? -d.ScannerCalibrationZ : 0d)
                        : ScannerIntrinsicCalibrationZ;   
                }
            }
            else
            {
                // otherwise compute from matrix
                RotationAnglesFromInverseMatrix(InverseTransform(includingIntrinsicRotation, deviceId).Transformation, out ax, out ay, out az);
            }
        }

        /// <summary>
        /// Applies a scanner calibration for the defined device.
        /// </summary>
        /// <param name="calibration"></param>
        public void ApplyScannerCalibrationForDevice(ScannerCalibration calibration)
        {
            if (calibration == null)
                throw new ArgumentNullException(nameof(calibration));
            // The calibration must report itself valid; its Status is put into the exception text.
            if (!calibration.IsValid)
                throw new InvalidOperationException("Cannot apply calibration: " + calibration.Status);
            // The calibration's source geometry must match this one in everything IsSimilarTo
            // checks with the scanner Z angles included, but without scan metadata.
            if (!calibration.ScanGeometry.IsSimilarTo(this))
                throw new InvalidOperationException("calibrated scangeometry is not similar to this geometry"); 

            var deviceId = calibration.DeviceId;
            var configName = calibration.ConfigName;
            var now = DateTime.Now;
            // Stays null when a named calibration has no active match, or when an unnamed one
            // meets more than one device.
            ScanGeometryDevice device = null;

            // A named calibration targets the active device with the same device id and name; an
            // unnamed one is only accepted for a geometry with a single device, whose id is then
            // not checked.
            if (configName != null)
            {
                // SingleOrDefault throws if two active devices share both id and name.
                device = Devices.SingleOrDefault(_ => _.DeviceId == deviceId && _.ConfigName == configName);
            }
            else if (_devices.Length == 1)
            {
                device = Devices.Single();
            }
            // Stored configurations are searched independently, with a null name matching a null
            // name, so an active device and a stored configuration can both receive the same
            // calibration.
            var switchConfig = Configurations?.SingleOrDefault(_ => _.DeviceId == deviceId && _.ConfigName == configName);
            if (device == null && switchConfig == null)
            {
                // Unnamed data with id 0 gets the fixed label, otherwise name and id are joined
                // with '#', for example "A#1".
                var msg = configName == null && deviceId == 0 ? "(legacy data)" : configName + "#" + deviceId;
                throw new InvalidOperationException("calibration " + msg + " is not applicable");
            }

            double ax, ay, az;
            // The calibration's rotation matrix becomes XZY Euler angles that are added onto the
            // existing calibration angles rather than replacing them, so applying the same
            // calibration twice doubles the correction.
            RotationAnglesFromInverseMatrix(calibration.Rotation, out ax, out ay, out az);
            // Both targets get the same timestamp, taken once before either update.
            if (device != null)
            {
                device.ScannerCalibrationX += ax;
                device.ScannerCalibrationY += ay;
                device.ScannerCalibrationZ += az;
                device.ScannerCalibrationDate = now;
            }
            if (switchConfig != null)
            {
                switchConfig.ScannerCalibrationX += ax;
                switchConfig.ScannerCalibrationY += ay;
                switchConfig.ScannerCalibrationZ += az;
                switchConfig.ScannerCalibrationDate = now;
            }
            // A named active device without a stored configuration of its own is appended to
            // Configurations as the same object, not a copy, so later changes to one show in the
            // other; unnamed or blank names are never added.
            if (device != null && switchConfig == null)
            {
                if (!string.IsNullOrWhiteSpace(configName))
                {
                    if (Configurations == null)
                        Configurations = new[] {device}; 
                    else
                        Configurations = Configurations.Append(device).ToArray();
                }
            }
        }

        public void ApplyScannerCalibration(ScanGeometry other, bool activeDevicesOnly)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Takes calibrated devices from the other geometry, one per configuration name with
            // active devices first; with activeDevicesOnly the other geometry's stored
            // configurations are ignored.
            var calibrations = other.EnumerateCalibratedDevices(activeDevicesOnly).ToArray();
            if (calibrations.Length == 0)
                throw new InvalidOperationException("no calibration data found");

            // Any unnamed calibration switches to the legacy path, which needs exactly one
            // calibration and exactly one local device.
            if (calibrations.Any(a => a.ConfigName == null))
            {
                // deprecated legacy data when switching was not supported (the first calibration must have a null config name)
                if (calibrations.Length > 1)
                    throw new InvalidOperationException("cannot apply mixed named/unnamed calibration data");
                if (NumberOfDevices != 1)
                    throw new InvalidOperationException("cannot apply legacy calibration to multiple devices");
                
                var d1 = Devices.Single();
                var local = calibrations[0];
                // The legacy calibration reaches the sole active device only; stored
                // configurations are left untouched.
                d1.ApplyCalibration(local);
                return;
            }

            // new calibrations are always stored with its configName, including device configurations
            var n = 0;
            // Each named calibration goes to every active device and every stored configuration
            // with the same name; n counts these updates so that a set of calibrations matching
            // nothing is reported.
            foreach (var c1 in calibrations)
            {
                // get all ScanGeometryDevices with the same ConfigName
                var config = c1.ConfigName;
                // ToList builds a fresh list, so adding the configurations does not alter Devices.
                var device = Devices.Where(_ => _.ConfigName == config).ToList();
                if (Configurations != null)
                    device.AddRange(Configurations.Where(_ => _.ConfigName == config));
                foreach (var d in device)
                {
                    n++;
                    d.ApplyCalibration(c1);
                }
            }

            if (n == 0)
                throw new InvalidOperationException("not matching device configurations found");
        }

        /// <summary>
        /// Copies the tower offsets, angles, joint length and position from other; trolley and scan
        /// fields stay unchanged.
        /// </summary>
        public void ApplyTowerModifications(ScanGeometry other, bool replaceDeviceGeometry)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            TowerDq = other.TowerDq;
            TowerDh = other.TowerDh;
            TowerDs = other.TowerDs;

            TowerJointAngle = other.TowerJointAngle;
            TowerHorizontalRotationAngle = other.TowerHorizontalRotationAngle;
            TowerJointLength = other.TowerJointLength;

            TowerPositionOnTrolley = other.TowerPositionOnTrolley;

            // for GX50: alte geometrie wird durch neue gessen (für alle device in device config)
            if (replaceDeviceGeometry && other.Devices != null)
            {
                // Devices are replaced only when both geometries are of the one scanner type
                // compared here; for any other pairing the flag has no effect.
                if (ScannerType == ScannerType.BrimetoGX50 && other.ScannerType == ScannerType.BrimetoGX50)
                {
                    // The setter copies the array but the device objects are shared with other, so
                    // later edits to them show in both geometries.
                    Devices = other.Devices;

                    // The query is lazy and reads Configurations each time it advances; because
                    // the loop reassigns Configurations, a later device whose name was just added
                    // is skipped, so each name is added once and existing configurations are not
                    // updated.
                    var configDevices = Devices.Where(device => Configurations == null || Configurations.All(a => a.ConfigName != device.ConfigName));
                    foreach (var device in configDevices)
                    {
                        Configurations = (Configurations ?? new ScanGeometryDevice[0]).Append(device).ToArray();
                    }
                }
            }
        }

        public bool TryGetMeasurementTime(out DateTime measurementTime)
        {
            // For a null name the method returns false with the current local time in the out
            // value.
            measurementTime = DateTime.Now;
            if (ScanName == null)
                return false;

            // RightToLeft makes the last run of 14 digits win when the name holds several; inside
            // a longer digit run the last 14 digits are taken.
            var match = System.Text.RegularExpressions.Regex.Match(ScanName, @"\d{14}", System.Text.RegularExpressions.RegexOptions.RightToLeft);
            // The digits are read as year, month, day, hour, minute and second in local time;
            // digits that form no valid time make TryParseExact fail and leave default(DateTime)
            // in the out value.
            return match.Success &&
                   DateTime.TryParseExact(match.Value, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo,
                                          DateTimeStyles.AssumeLocal, out measurementTime);
        }

        /// <summary>
        ///   Performs a value compare of the passed object.
        /// </summary>
        /// <param name="obj">
        ///   The object.
        /// </param>
        /// <returns>
        ///   <c>true</c> if the passed gizmo is value identical with this instance; otherwise false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The as cast turns null and any other type into a null argument, which the typed
            // overload treats as not equal.
            return Equals(obj as ScanGeometry);
        }

        /// <summary>
        ///   Performs a value compare of the passed scan geometry.
        /// </summary>
        /// <returns></returns>
        public bool Equals(ScanGeometry other)
        {
            // Devices and configurations are compared position by position, so the same devices in
            // another order are not equal; FileCreationDate and StoredHashCode are ignored, so
            // stamping during serialization does not change equality.
            var numberOfDevices = NumberOfDevices;
            if (other == null || other.NumberOfDevices != numberOfDevices)
                return false;

            for (var i = 0; i < numberOfDevices; i++)
            {
                if (!this._devices[i].Equals(other._devices[i]))
                    return false;
            }

            // A null configuration list equals an empty one, matching GetHashCode, which adds no
            // term for either.
            var thisConfigs = Configurations ?? new ScanGeometryDevice[0];
            var otherConfigs = other.Configurations ?? new ScanGeometryDevice[0];
            if (thisConfigs.Length != otherConfigs.Length)
                return false;
            for (var i = 0; i < thisConfigs.Length; i++)
            {
                if(!thisConfigs[i].Equals(otherConfigs[i]))
                    return false;
            }

            // double.Equals treats NaN as equal to NaN, so two geometries with a NaN intrinsic
            // calibration compare equal, which == would not do.
            return TowerPositionOnTrolley == other.TowerPositionOnTrolley && TowerDq.Equals(other.TowerDq) &&
                   TowerDs.Equals(other.TowerDs) && TowerDh.Equals(other.TowerDh) &&
                   TowerJointAngle.Equals(other.TowerJointAngle) &&
                   TowerHorizontalRotationAngle.Equals(other.TowerHorizontalRotationAngle) &&
                   TowerJointLength.Equals(other.TowerJointLength) && string.Equals(TrolleySerialNo, other.TrolleySerialNo) && string.Equals(TrolleyFirmwareVersion, other.TrolleyFirmwareVersion) &&
                   TrolleyFixedDq.Equals(other.TrolleyFixedDq) &&
                   TrolleyFixedDs.Equals(other.TrolleyFixedDs) && TrolleyFixedDh.Equals(other.TrolleyFixedDh) &&
                   TrolleyGaugeAdapterDq.Equals(other.TrolleyGaugeAdapterDq) &&
                   TrolleyCenterDq.Equals(other.TrolleyCenterDq) &&
                   TrolleyCenterDs.Equals(other.TrolleyCenterDs) && TrolleyCenterDh.Equals(other.TrolleyCenterDh) &&
                   string.Equals(ScanName, other.ScanName) && string.Equals(ScanMode, other.ScanMode) &&
                   string.Equals(ScanQuality, other.ScanQuality) && ScanDirection == other.ScanDirection &&
                   ScannerMechanicalAngleZ.Equals(other.ScannerMechanicalAngleZ) &&
                   ScannerIntrinsicAngleZ.Equals(other.ScannerIntrinsicAngleZ) &&
                   ScannerIntrinsicCalibrationZ.Equals(other.ScannerIntrinsicCalibrationZ);
        }

        /// <summary>
        ///   Gets a hash code for this value (two gizmos with the same hash-code are not necessarily equal).
        /// </summary>
        /// <returns>
        ///   An Int32.
        /// </returns>
        public override int GetHashCode()
        {
            // devices
            var hashCode = NumberOfDevices;
	        foreach(var device in this.Devices)
	        {
				// Starts from the device count and folds each device's hash in order with a
				// multiply-xor step; unchecked lets the multiplication wrap around instead of
				// throwing.
				unchecked
				{
					hashCode = (hashCode * 397) ^ device.GetHashCode();
				}
	        }

			unchecked
            {
                hashCode = (hashCode * 397) ^ (int) TowerPositionOnTrolley;
                // double.GetHashCode depends only on the value, so the numeric terms come out the
                // same in every run, which the stored hash needs.
                hashCode = (hashCode * 397) ^ TowerDq.GetHashCode();
                hashCode = (hashCode * 397) ^ TowerDs.GetHashCode();
                hashCode = (hashCode * 397) ^ TowerDh.GetHashCode();
                hashCode = (hashCode * 397) ^ TowerJointAngle.GetHashCode();
                hashCode = (hashCode * 397) ^ TowerHorizontalRotationAngle.GetHashCode();
                hashCode = (hashCode * 397) ^ TowerJointLength.GetHashCode();

                // Strings use GetPersistentHashCode rather than string.GetHashCode, because the
                // result is written to files and string.GetHashCode is not guaranteed to be the
                // same in another process.
                hashCode = (hashCode * 397) ^ TrolleySerialNo.GetPersistentHashCode();
                hashCode = (hashCode * 397) ^ TrolleyFirmwareVersion.GetPersistentHashCode();
                hashCode = (hashCode*397) ^ TrolleyFixedDq.GetHashCode();
				hashCode = (hashCode * 397) ^ TrolleyFixedDs.GetHashCode();
				hashCode = (hashCode * 397) ^ TrolleyFixedDh.GetHashCode();
				hashCode = (hashCode * 397) ^ TrolleyGaugeAdapterDq.GetHashCode();
				hashCode = (hashCode * 397) ^ TrolleyCenterDq.GetHashCode();
				hashCode = (hashCode * 397) ^ TrolleyCenterDs.GetHashCode();
				hashCode = (hashCode * 397) ^ TrolleyCenterDh.GetHashCode();

                hashCode = (hashCode*397) ^ ScanName.GetPersistentHashCode();
                hashCode = (hashCode * 397) ^ ScanMode.GetPersistentHashCode();
                hashCode = (hashCode * 397) ^ ScanQuality.GetPersistentHashCode();
				hashCode = (hashCode * 397) ^ (int)ScanDirection;

                hashCode = (hashCode * 397) ^ ScannerMechanicalAngleZ.GetHashCode();
                hashCode = (hashCode * 397) ^ ScannerIntrinsicAngleZ.GetHashCode();
                // A NaN intrinsic calibration adds no term at all, while any number adds one.
                if (!double.IsNaN(ScannerIntrinsicCalibrationZ))
                hashCode = (hashCode * 397) ^ (ScannerIntrinsicCalibrationZ + 10d).GetHashCode();      // scanner calibration z is 0.0; causes problem in hashcode

                // switching configurations
                foreach (var c in Configurations ?? new ScanGeometryDevice[0])
                {
                    // Configurations are folded in last and in order; a null list adds nothing,
                    // just like an empty one.
                    hashCode = (hashCode*397) ^ c.GetHashCode();
                }

                // FileCreationDate and StoredHashCode never enter the hash, so OnSerializing can
                // store it in the instance without changing it.
                return hashCode;
            }
        }

        /// <summary>
        ///   Determines whether this instance is similar to the other object (ignores calibration parameters and time-of measurement).
        /// </summary>
        /// <param name="other">
        ///   The other.
        /// </param>
        /// <returns>
        ///   <c>true</c> if this instance is identical to the other; otherwise <c>false</c>.
        /// </returns>
        public bool IsSimilarTo(ScanGeometry other)
        {
            // Defaults to checking the scanner Z angles and comparing the devices.
            return IsSimilarTo(other, true);
        }

		/// <summary>
		///   Determines whether this instance is similar to the other object (ignores calibration parameters and optionally performed time of measurement).
		/// </summary>
		/// <param name="other">
		///   The other.
		/// </param>
		/// <param name="checkScanRotation">
		///   if set to <c>true</c> [check scan rotation].
		/// </param>
		/// <param name="compareDevices">
		///   if set to <c>true</c> [check device ids].
		/// </param>
		/// <param name="ignoreConfiguration">
		///   if set to <c>true</c> the devices' configuration names are not compared.
		/// </param>
		/// <returns>
		///   <c>true</c> if this instance is identical to the other; otherwise <c>false</c>.
		/// </returns>
		public bool IsSimilarTo(ScanGeometry other, bool checkScanRotation, bool compareDevices = true, bool ignoreConfiguration = false)
        {
            // 2nd check
            var numberOfDevices = NumberOfDevices;
            // The device count must match even when compareDevices is false.
            if (other == null || numberOfDevices != other.NumberOfDevices)
                return false;
            
            // The identity shortcut comes after the null and count checks, which an identical
            // instance passes anyway.
            if (ReferenceEquals(this, other))
                return true;

            // 1st check
            if (checkScanRotation)
            {
                // The three Z angles must match exactly; double.Equals lets two NaN intrinsic
                // calibrations match.
                if (!ScannerMechanicalAngleZ.Equals(other.ScannerMechanicalAngleZ) || !ScannerIntrinsicAngleZ.Equals(other.ScannerIntrinsicAngleZ) ||
                    !ScannerIntrinsicCalibrationZ.Equals(other.ScannerIntrinsicCalibrationZ))
                {
                    return false;
                }
            }

            // 3rd check
            for (var i = 0; i < numberOfDevices; i++)
            {
                // Devices are compared position by position with their own similarity rule,
                // skipped entirely when compareDevices is false.
                if (compareDevices && !_devices[i].IsSimilarTo(other._devices[i], ignoreConfiguration))
                    return false;
            }

            // 4th check
            return TowerPositionOnTrolley == other.TowerPositionOnTrolley && TowerDq.Equals(other.TowerDq) && TowerDs.Equals(other.TowerDs) && TowerDh.Equals(other.TowerDh) &&
                   TowerJointAngle.Equals(other.TowerJointAngle) && TowerHorizontalRotationAngle.Equals(other.TowerHorizontalRotationAngle) && TowerJointLength.Equals(other.TowerJointLength) &&
                   string.Equals(TrolleySerialNo, other.TrolleySerialNo) && string.Equals(TrolleyFirmwareVersion, other.TrolleyFirmwareVersion) &&
                   TrolleyFixedDq.Equals(other.TrolleyFixedDq) && TrolleyFixedDs.Equals(other.TrolleyFixedDs) && TrolleyFixedDh.Equals(other.TrolleyFixedDh) &&
                   TrolleyGaugeAdapterDq.Equals(other.TrolleyGaugeAdapterDq) && TrolleyCenterDq.Equals(other.TrolleyCenterDq) && TrolleyCenterDs.Equals(other.TrolleyCenterDs) &&
                   TrolleyCenterDh.Equals(other.TrolleyCenterDh);
        }

        public override string ToString()
        {
            // The perpendicular case leaves all angles out of the text.
            if (IsPerpendicularScan())
                return string.Format(NumberFormatInfo.InvariantInfo, "perpendicular {0} scan at {1}", ScannerType, TowerPositionOnTrolley);

            // Mechanical plus intrinsic Z in whole degrees, for example 0.5236 + 0 rad gives 30°;
            // the intrinsic calibration is not included.
            var rz = (int) Math.Round((ScannerMechanicalAngleZ + ScannerIntrinsicAngleZ)*180.0/Math.PI);
            var j = (int) Math.Round(TowerJointAngle*180.0/Math.PI);
            var h = (int) Math.Round(TowerHorizontalRotationAngle*180.0/Math.PI);
            // Tower angles that round to 0° count as no tower rotation here, although
            // IsPerpendicularScan demands exactly zero.
            if (j == 0 && h == 0)
                return string.Format(NumberFormatInfo.InvariantInfo, "{0} {1}° scan at {2}", ScannerType, rz, this.TowerPositionOnTrolley);

            // Invariant formatting makes the text the same on every machine.
            return string.Format(NumberFormatInfo.InvariantInfo, "{0} {1}° scan at {2} (tower J={3}°, H={4}°)", ScannerType, rz, TowerPositionOnTrolley, j, h);
        }

        /// <summary>
        ///   Clones this instance and all its child gizmos.
        /// </summary>
        /// <returns>
        ///   The method returns a deep cloned copy of this instance.
        /// </returns>
        public object Clone()
        {
            // The interface clone keeps the session-specific fields.
            return Clone(true);
        }

        /// <summary>
        ///   Clones this instance and all its child gizmos.
        /// </summary>
        /// <returns>
        ///   The method returns a deep cloned copy of this instance.
        /// </returns>
        public ScanGeometry Clone(bool cloneSessionSpecificParameters)
        {
            var devicesLength = _devices.Length;
            var devices = new ScanGeometryDevice[devicesLength];
            for (int i = 0; i < devicesLength; i++)
            {
                // Each device is cloned through its own Clone, so the copy shares no device object
                // with this instance.
                devices[i] = (ScanGeometryDevice)_devices[i].Clone();
            }
            // The constructor requires a non-empty device array; the tower fields are copied in
            // every case.
            var clone = new ScanGeometry(devices)
            {
                TowerPositionOnTrolley = TowerPositionOnTrolley,
                TowerDq = TowerDq,
                TowerDs = TowerDs,
                TowerDh = TowerDh,
                TowerJointAngle = TowerJointAngle,
                TowerHorizontalRotationAngle = TowerHorizontalRotationAngle,
                TowerJointLength = TowerJointLength
            };

            // Trolley offsets, scan metadata and all three scanner Z angles are copied only with
            // the flag; without it they keep defaults, so the intrinsic calibration becomes 0
            // rather than NaN and Validate reports missing trolley geometry. FileCreationDate and
            // StoredHashCode are never copied.
            if (cloneSessionSpecificParameters)
            {
                clone.TrolleySerialNo = TrolleySerialNo;
                clone.TrolleyFirmwareVersion = TrolleyFirmwareVersion;
                clone.TrolleyFixedDq = TrolleyFixedDq;
                clone.TrolleyFixedDs = TrolleyFixedDs;
                clone.TrolleyFixedDh = TrolleyFixedDh;
                clone.TrolleyGaugeAdapterDq = TrolleyGaugeAdapterDq;
                clone.TrolleyCenterDq = TrolleyCenterDq;
                clone.TrolleyCenterDs = TrolleyCenterDs;
                clone.TrolleyCenterDh = TrolleyCenterDh;
                clone.ScanName = ScanName;
                clone.ScanMode = ScanMode;
                clone.ScanQuality = ScanQuality;
                clone.ScanDirection = ScanDirection;
                clone.ScannerMechanicalAngleZ = ScannerMechanicalAngleZ;
                clone.ScannerIntrinsicAngleZ = ScannerIntrinsicAngleZ;
                clone.ScannerIntrinsicCalibrationZ = ScannerIntrinsicCalibrationZ;
            }

            // A null list stays null on the clone; otherwise each configuration is cloned, which
            // also separates a configuration that shared its object with an active device.
            if (Configurations == null)
                return clone;
            var l = Configurations.Length;
            clone.Configurations = new ScanGeometryDevice[l];
            for (var i = 0; i < l; i++)
                clone.Configurations[i] = (ScanGeometryDevice) Configurations[i].Clone();

            return clone;
        }

        /// <summary>
        /// Returns the forward scanner rotation.
        /// </summary>
        /// <param name="includingIntrinsicRotation"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        private Matrix3D ForwardScannerRotation(bool includingIntrinsicRotation, int deviceId)
        {
            var device = this[deviceId];
            var azs = GetHorizontalScannerRotationAngle(includingIntrinsicRotation, deviceId);
            // The horizontal Z angle is applied with a negated sign, the mirror of the rotation in
            // InverseScannerRotation.
            var raz = Matrix3D.Rotate(Vector3D.ZAxis, -azs);
            var r0 = RotationAnglesToMatrix(false, device.ScannerRotationX, device.ScannerRotationY, device.ScannerRotationZ);
            var r1 = RotationAnglesToMatrix(false, device.ScannerCalibrationX, device.ScannerCalibrationY, device.ScannerCalibrationZ);
            // Reversed order with each factor inverted relative to InverseScannerRotation, so the
            // two results are exact inverses.
            return r1 * r0 * raz;
        }

        /// <summary>
        ///   Gets the inverse (i.e. the backward transformation of the) scanner rotation matrix.
        /// </summary>
        /// <param name="includingIntrinsicRotation">
        ///   The including Intrinsic Rotation.
        /// </param>
        /// <param name="deviceId">
        ///   The device identifier.
        /// </param>
        /// <returns>
        ///   The scanner rotation.
        /// </returns>
        private Matrix3D InverseScannerRotation(bool includingIntrinsicRotation, int deviceId)
        {
            var device = this[deviceId];
            // With vectors multiplied from the right, as elsewhere here, the calibration rotation
            // acts first, then the device rotation, then the horizontal Z angle.
            var ri1 = RotationAnglesToMatrix(true, device.ScannerCalibrationX, device.ScannerCalibrationY, device.ScannerCalibrationZ);
            var ri0 = RotationAnglesToMatrix(true, device.ScannerRotationX, device.ScannerRotationY, device.ScannerRotationZ);

            var azs = GetHorizontalScannerRotationAngle(includingIntrinsicRotation, deviceId);
            var riaz = Matrix3D.Rotate(Vector3D.ZAxis, azs);
            return riaz * ri0 * ri1;
        }

        /// <summary>
        /// Converts rotation matrix to euler in XZY convention.
        /// </summary>
        /// <param name="inverse">Whether inverse matrix should be returned</param>
        /// <param name="rx"></param>
        /// <param name="ry"></param>
        /// <param name="rz"></param>
        /// <returns></returns>
        private static Matrix3D RotationAnglesToMatrix(bool inverse, double rx, double ry, double rz)
        {
            // The inverse branch uses the angles as given in X·Z·Y order; the forward branch
            // negates them and reverses the order to Y·Z·X, which gives exactly the inverse matrix
            // of the other branch.
            if (inverse)
            {
                var rix = Matrix3D.Rotate(Vector3D.XAxis, rx);
                var riy = Matrix3D.Rotate(Vector3D.YAxis, ry);
                var riz = Matrix3D.Rotate(Vector3D.ZAxis, rz);
                return rix * riz * riy;
            }
            else
            {
                var rx0 = Matrix3D.Rotate(Vector3D.XAxis, -rx);
                var ry0 = Matrix3D.Rotate(Vector3D.YAxis, -ry);
                var rz0 = Matrix3D.Rotate(Vector3D.ZAxis, -rz);
                return ry0 * rz0 * rx0;
            }
        }

        private static void RotationAnglesFromInverseMatrix(Matrix3D m, out double rx, out double ry, out double rz)
        {
            // The extractor's result is taken as X, Y and Z in that index order, matching the
            // X·Z·Y composition of the inverse branch of RotationAnglesToMatrix.
            var angles = m.EulerAnglesFromRotationMatrixXzy();
            rx = angles[0];
            ry = angles[1];
            rz = angles[2];
        }

        private double GetHorizontalScannerRotationAngle(bool includingIntrinsicRotation, int deviceId)
        {
            // Without intrinsic rotation only the mechanical angle counts.
            if (!includingIntrinsicRotation)
            {
                return ScannerMechanicalAngleZ;
            }

            // A stored intrinsic calibration is added directly, for example mechanical 0.1,
            // intrinsic 0.02 and calibration −0.005 give 0.115.
            if (!double.IsNaN(ScannerIntrinsicCalibrationZ))
            {
                return ScannerMechanicalAngleZ + ScannerIntrinsicAngleZ + ScannerIntrinsicCalibrationZ;
            }
            // With NaN the device calibration Z is subtracted for the one scanner type compared
            // here and nothing is added for others; for example mechanical 0.1, intrinsic 0.02 and
            // device calibration Z 0.003 give 0.117 for that type and 0.12 otherwise.
            var azcal = (ScannerType == ScannerType.BrimetoTX8) ? -this[deviceId].ScannerCalibrationZ : 0d;
            return ScannerMechanicalAngleZ + ScannerIntrinsicAngleZ + azcal;
        }

        /// <summary>
        ///   Gets the forward tower rotation.
        /// </summary>
        /// <returns>
        ///   A Matrix3D.
        /// </returns>
        private Matrix3D ForwardTowerRotation()
        {
            // The joint angle about Y acts first, then the horizontal rotation about Z, with
            // vectors multiplied from the right.
            Matrix3D ry = Matrix3D.Rotate(Vector3D.YAxis, TowerJointAngle);
            Matrix3D rz = Matrix3D.Rotate(Vector3D.ZAxis, TowerHorizontalRotationAngle);
            return rz * ry;
        }

        /// <summary>
        ///   Gets the inverse (i.e. the backward transformation of the) tower rotation matrix (swapping both values and sign).
        /// </summary>
        /// <returns>
        ///   The inverted forward tower rotation.
        /// </returns>
        private Matrix3D InverseTowerRotation()
        {
            // Negated angles in reverse order, so the result is exactly the inverse of
            // ForwardTowerRotation.
            Matrix3D rz = Matrix3D.Rotate(Vector3D.ZAxis, -TowerHorizontalRotationAngle);
            Matrix3D ry = Matrix3D.Rotate(Vector3D.YAxis, -TowerJointAngle);
            return ry * rz;
        }

        /// <summary>
        /// Returns the vector defined by the tower position on trolley
        /// </summary>
        /// <returns></returns>
        internal Vector3D VecTrolley()
        {
            // Undefined or any other value throws, so every transform, GetScanTranslation and
            // ComputeRelativeScannerPlane fail until the tower position is set.
            switch (this.TowerPositionOnTrolley)
            {
                case TowerPosition.Center:
                    return this.VecTrolleyCenter(true);
                case TowerPosition.FixedSide:
                    return this.VecTrolleyFixedSide();
                
                default:
                    throw new NotSupportedException("TowerPositionOnTrolley = " + TowerPositionOnTrolley);
            }
        }

        /// <summary>
        /// Returns the vector of the trolley for tower position fixed side
        /// </summary>
        /// <returns></returns>
        internal Vector3D VecTrolleyFixedSide()
        {
            return new Vector3D(TrolleyFixedDq, TrolleyFixedDs, TrolleyFixedDh);
        }

        /// <summary>
        /// Returns the vector of the trolley for tower position center
        /// </summary>
        /// <param name="includingGaugeAdapter"></param>
        /// <returns></returns>
        internal Vector3D VecTrolleyCenter(bool includingGaugeAdapter)
        {
            // The gauge adapter only shifts the center position along Dq; Validate checks the
            // vector without it.
            if(includingGaugeAdapter)
                return new Vector3D(TrolleyCenterDq + TrolleyGaugeAdapterDq, TrolleyCenterDs, TrolleyCenterDh);
            else
                return new Vector3D(TrolleyCenterDq, TrolleyCenterDs, TrolleyCenterDh);
        }

        internal Vector3D VecTowerBase()
        {
            return new Vector3D(TowerDq, TowerDs, TowerDh);
        }

        internal Vector3D VecTowerJoint()
        {
            // The joint runs along local Z, so TowerJointLength only moves the scanner along the
            // axis that the tower rotation turns.
            return new Vector3D(0d, 0d, TowerJointLength);
        }

        /// <summary>
        /// Enumerates all configurations that are calibrated and their IsCalibrated() method returns <c>true</c>.
        /// </summary>
        /// <param name="activeDevicesOnly"></param>
        /// <returns></returns>
        private IEnumerable<ScanGeometryDevice> EnumerateCalibratedDevices(bool activeDevicesOnly)
        {
            // active device must always have a name
            var devices = new List<ScanGeometryDevice>(Devices.Where(_ => _.IsCalibrated()));
            // Stored configurations join only when all devices are wanted, and only named ones,
            // after the active devices.
            if (Configurations != null && !activeDevicesOnly)
                devices.AddRange(Configurations.Where(w => w.ConfigName != null && w.IsCalibrated()));

            // only yield a configuration once
            var configNames = new HashSet<string>();
            foreach (var d in devices)
            {
                var configName = d.ConfigName;
                // An active device hides a stored configuration with the same name because it
                // comes first; devices with a null name are all yielded, which lets
                // ApplyScannerCalibration detect mixed unnamed data.
                if (configName != null && !configNames.Add(configName))
                    continue;
                yield return d;
            }
        }

        #region Serialization

        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            // The data contract serializer fills fields without running a constructor, so the
            // at-least-one-device rule is restored here; the placeholder device has Unknown type,
            // so Validate reports UndefinedScannerType.
            if(this.Devices == null ||  _devices.Length == 0)
            {
                // fix for deserialized ScanGeometry
                this.Devices = new[] {new ScanGeometryDevice { ScannerType = ScannerType.Unknown }};
            }
            // Configurations is not a data member, so it arrives null and is set to an empty array
            // here.
            if (Configurations == null)
            {
                // fixing version 4.42.x scan geometry
                Configurations = new ScanGeometryDevice[0];
            }
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext c)
        {
            // Stamps the save time and the current hash just before writing; the hash is taken
            // before Configurations is normalized, which does not matter because null and empty
            // hash the same.
            FileCreationDate = DateTime.Now;
            StoredHashCode = GetHashCode();
            if (Configurations == null)
            {
                // fixing version 4.42.x scan geometry
                Configurations = new ScanGeometryDevice[0];
            }
        }

        #endregion

        #region Nested Type: TowerPosition

        /// <summary>
        ///   Defines an enumeration.
        /// </summary>
        [PublicAPI]
        public enum TowerPosition
        {
            /// <summary>
            ///   Defines an enum value.
            /// </summary>
            Undefined = 0,

            /// <summary>
            ///   Defines an enum value.
            /// </summary>
            Center = 1,

            /// <summary>
            ///   Defines an enum value.
            /// </summary>
            FixedSide = 2,

            /// <summary>
            ///   The tower editor's name for <see cref="FixedSide"/>: the fixed side is the left rail of the trolley frame.
            /// </summary>
            Left = FixedSide,

            /// <summary>
            ///   The tower editor's name for <see cref="Center"/>: the mount beyond the gauge adapter, right of the fixed side.
            /// </summary>
            Right = Center
        }

        #endregion
    }
}
