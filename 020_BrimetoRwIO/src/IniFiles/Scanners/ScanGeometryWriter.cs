/*
 * Serialises a ScanGeometry into the sectioned settings format the reader parses. Sections are
 * produced lazily in a fixed order: General, a Scanner and optional ScannerCalibration section per
 * device, Tower, optional Trolley and ScanSession, then named configurations, each followed by a
 * blank line. Writing changes the geometry, since the General section stamps it with the current
 * time and its hash code. Optional values are omitted when null, empty, zero or NaN, and the
 * reader leaves the matching properties untouched when their keys are absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using static System.Globalization.NumberFormatInfo;

namespace Brimeto.Rw.IO.IniFiles.Scanners {

	public class ScanGeometryWriter : IniStreamWriter {
		/// <summary>
		/// Invariant culture keeps the decimal point independent of the current locale, as the
		/// reader expects.
		/// </summary>
		private static readonly System.Globalization.NumberFormatInfo Nf = InvariantInfo;

		public static void Write(ScanGeometry scanGeometry, string filename) {
			using ScanGeometryWriter scanInfoWriter = new ScanGeometryWriter(filename);
			scanInfoWriter.WriteScanGeometry(scanGeometry);
		}

		internal ScanGeometryWriter(Stream stream) : base(stream) {
		}

		internal ScanGeometryWriter(string filename) : base(filename) {
		}

		internal void WriteScanGeometry(ScanGeometry scanGeometry) {
			if (scanGeometry == null) throw new ArgumentNullException();

			foreach (IniSection section in EnumerateSections(scanGeometry)) {
				WriteSection(section);
				this.WriteLine();
			}
		}

		private static IEnumerable<IniSection> EnumerateSections(ScanGeometry s) {
			yield return new IniSection("General", EnumerateGeneralSection(s));

			// Because sections are yielded lazily, these device checks run only after the General
			// section has already been written.
			if (s.Devices == null) throw new ArgumentException("invalid number of devices");
			// Ids are deduplicated and sorted, so devices are written in ascending DeviceId order.
			int[] devices = s.Devices.Select(device => device.DeviceId).Distinct().OrderBy(id => id).ToArray();
			if (devices.Length == 0)
				throw new ArgumentException("invalid number of devices");
			if (devices.Length != s.NumberOfDevices)
				throw new ArgumentException("Duplicate DeviceIds");
			foreach (IniSection section in EnumerateDeviceSections(s, devices))
				yield return section;

			yield return new IniSection("Tower", EnumerateTowerSection(s));

			// Trolley and ScanSession sections are left out when they would carry only default
			// values.
			if (HasTrolleyValues(s))
				yield return new IniSection("Trolley", EnumerateTrolleySection(s));
			if (HasScanSession(s))
				yield return new IniSection("ScanSession", EnumerateScanSessionSection(s));

			foreach (IniSection section in EnumerateConfigurationSections(s))
				yield return section;
		}

		private static IEnumerable<IniSection> EnumerateDeviceSections(ScanGeometry s, int[] deviceIds) {
			foreach (int deviceId in deviceIds) {
				// A single device gets the plain names "Scanner" and "ScannerCalibration"; with
				// several, the id is appended, e.g. "Scanner2". DeviceId is written inside both
				// sections, so the reader resolves the device either way.
				string name = deviceIds.Length > 1 ? "Scanner" + deviceId.ToString() : "Scanner";
				yield return new IniSection(name, EnumerateScannerSection(s, deviceId));

				if (HasScannerCalibration(s[deviceId])) {
					name = deviceIds.Length > 1 ? "ScannerCalibration" + deviceId.ToString() :
						"ScannerCalibration";
					yield return new IniSection(name, EnumerateScannerCalibrationSection(s, deviceId));
				}
			}
		}

		private static IEnumerable<IniSection> EnumerateConfigurationSections(ScanGeometry s) {
			if (s.Configurations == null)
				yield break;

			// Unnamed configurations are skipped. DeviceId 1 with ConfigName "Summer" gives
			// "Configuration1-Summer", from which the reader can recover the name after the first
			// dash.
			foreach (ScanGeometryDevice c in s.Configurations.Where(w => w.ConfigName != null)) {
				string name = "Configuration" + c.DeviceId.ToString() + "-" + c.ConfigName;
				yield return new IniSection(name, EnumerateConfigurationSection(c));
			}
		}

		private static IEnumerable<IniEntry> EnumerateGeneralSection(ScanGeometry s) {
			// The geometry passed in is modified: FileCreationDate becomes the local current time,
			// and the hash is taken after that assignment.
			s.FileCreationDate = DateTime.Now;
			s.StoredHashCode = s.GetHashCode();

			yield return Entry("FileCreationDate", s.FileCreationDate);
			yield return Entry("StoredHashCode", s.StoredHashCode);
		}

		private static IEnumerable<IniEntry> EnumerateScannerSection(ScanGeometry s, int deviceId) =>
			EnumerateScanDeviceEntries(s[deviceId]);

		private static IEnumerable<IniEntry> EnumerateScannerCalibrationSection(ScanGeometry s, int deviceId) {
			ScanGeometryDevice d = s[deviceId];
			yield return Entry("DeviceId", d.DeviceId);
			foreach (IniEntry entry in EnumerateScannerCalibrationEntries(d))
				yield return entry;
		}

		private static IEnumerable<IniEntry> EnumerateConfigurationSection(ScanGeometryDevice d) {
			foreach (IniEntry entry in EnumerateScanDeviceEntries(d))
				yield return entry;
			if (!HasScannerCalibration(d))
				yield break;
			foreach (IniEntry entry in EnumerateScannerCalibrationEntries(d))
				yield return entry;
		}

		private static IEnumerable<IniEntry> EnumerateScanDeviceEntries(ScanGeometryDevice d) {
			yield return Entry("DeviceId", d.DeviceId);
			// A null or whitespace ConfigName is omitted; for configurations the reader then
			// derives it from the section name.
			if (!string.IsNullOrWhiteSpace(d.ConfigName))
				yield return Entry("ConfigName", d.ConfigName);
			yield return Entry("ScannerType", d.ScannerType.ToString());
			if (!string.IsNullOrEmpty(d.ScannerSerialNo))
				yield return Entry("ScannerSerialNo", d.ScannerSerialNo);

			yield return Entry("ScannerDq", d.ScannerDq);
			yield return Entry("ScannerDs", d.ScannerDs);
			yield return Entry("ScannerDh", d.ScannerDh);

			// Rotations of exactly zero are omitted (-0.0 also equals 0.0 here); the other scanner
			// values are always written.
			if (!d.ScannerRotationX.Equals(0.0))
				yield return Entry("ScannerRotationX", d.ScannerRotationX);
			if (!d.ScannerRotationY.Equals(0.0))
				yield return Entry("ScannerRotationY", d.ScannerRotationY);
			if (!d.ScannerRotationZ.Equals(0.0))
				yield return Entry("ScannerRotationZ", d.ScannerRotationZ);

		}
		private static IEnumerable<IniEntry> EnumerateScannerCalibrationEntries(ScanGeometryDevice d) {
			yield return Entry("ScannerCalibrationDate", d.ScannerCalibrationDate);
			yield return Entry("ScannerCalibrationX", d.ScannerCalibrationX);
			yield return Entry("ScannerCalibrationY", d.ScannerCalibrationY);
			yield return Entry("ScannerCalibrationZ", d.ScannerCalibrationZ);
		}

		private static IEnumerable<IniEntry> EnumerateTowerSection(ScanGeometry s) {
			// Every tower value is written, even zeros, because the reader reads position and
			// offsets unconditionally.
			yield return Entry("TowerPositionOnTrolley", s.TowerPositionOnTrolley.ToString());
			yield return Entry("TowerDq", s.TowerDq);
			yield return Entry("TowerDs", s.TowerDs);
			yield return Entry("TowerDh", s.TowerDh);
			yield return Entry("TowerJointAngle", s.TowerJointAngle);
			yield return Entry("TowerHorizontalRotationAngle", s.TowerHorizontalRotationAngle);
			yield return Entry("TowerJointLength", s.TowerJointLength);
		}

		private static IEnumerable<IniEntry> EnumerateTrolleySection(ScanGeometry s) {
			if (!string.IsNullOrEmpty(s.TrolleySerialNo))
				yield return Entry("TrolleySerialNo", s.TrolleySerialNo);
			if (!string.IsNullOrEmpty(s.TrolleyFirmwareVersion))
				yield return Entry("TrolleyFirmwareVersion", s.TrolleyFirmwareVersion);

			yield return Entry("TrolleyFixedDq", s.TrolleyFixedDq);
			yield return Entry("TrolleyFixedDs", s.TrolleyFixedDs);
			yield return Entry("TrolleyFixedDh", s.TrolleyFixedDh);

			yield return Entry("TrolleyGaugeAdapterDq", s.TrolleyGaugeAdapterDq);

			yield return Entry("TrolleyCenterDq", s.TrolleyCenterDq);
			yield return Entry("TrolleyCenterDs", s.TrolleyCenterDs);
			yield return Entry("TrolleyCenterDh", s.TrolleyCenterDh);
		}

		private static IEnumerable<IniEntry> EnumerateScanSessionSection(ScanGeometry s) {
			if (!string.IsNullOrEmpty(s.ScanName))
				yield return Entry("ScanName", s.ScanName);
			if (!string.IsNullOrEmpty(s.ScanMode))
				yield return Entry("ScanMode", s.ScanMode);
			if (!string.IsNullOrEmpty(s.ScanQuality))
				yield return Entry("ScanQuality", s.ScanQuality);
			// The enum member name is written, as the reader passes it to Enum.Parse; Undefined is
			// omitted.
			if (s.ScanDirection != Core.Direction.Undefined)
				yield return Entry("ScanDirection", s.ScanDirection.ToString());

			yield return Entry("ScannerMechanicalAngleZ", s.ScannerMechanicalAngleZ);
			yield return Entry("ScannerIntrinsicAngleZ", s.ScannerIntrinsicAngleZ);

			if (!double.IsNaN(s.ScannerIntrinsicCalibrationZ))
				yield return Entry("ScannerIntrinsicCalibrationZ", s.ScannerIntrinsicCalibrationZ);
		}

		private static bool HasTrolleyValues(ScanGeometry s) {
			// Any non-null string, even an empty one, makes the section appear, though
			// EnumerateTrolleySection then skips empty strings.
			if (s.TrolleyFirmwareVersion != null || s.TrolleySerialNo != null)
				return true;

			if (!s.TrolleyCenterDq.Equals(0.0) || !s.TrolleyCenterDs.Equals(0.0) ||
				!s.TrolleyCenterDh.Equals(0.0))
				return true;

			if (!s.TrolleyGaugeAdapterDq.Equals(0.0))
				return true;

			if (!s.TrolleyFixedDq.Equals(0.0) || !s.TrolleyFixedDs.Equals(0.0) ||
				!s.TrolleyFixedDh.Equals(0.0))
				return true;

			return false;
		}

		private static bool HasScanSession(ScanGeometry s) {
			if (s.ScanName != null || s.ScanMode != null || s.ScanQuality != null)
				return true;

			if (s.ScanDirection != Core.Direction.Undefined)
				return true;

			if (!s.ScannerMechanicalAngleZ.Equals(0.0) || !s.ScannerIntrinsicAngleZ.Equals(0.0))
				return true;

			if (!double.IsNaN(s.ScannerIntrinsicCalibrationZ) && !s.ScannerIntrinsicCalibrationZ.Equals(0.0))
				return true;

			return false;
		}

		/// <summary>
		/// DateTime.MinValue, the default of an unset DateTime, means no calibration.
		/// </summary>
		private static bool HasScannerCalibration(ScanGeometryDevice d) => d.ScannerCalibrationDate > DateTime.MinValue;

		private static IniEntry Entry(string key, string value) => new IniEntry(key, value);

		private static IniEntry Entry(string key, DateTime dateTime) {
			// "O" is the ISO 8601 round-trip format and records the DateTimeKind, e.g. a UTC time
			// ends in "Z".
			string value = dateTime.ToString("O", Nf);
			return new IniEntry(key, value);
		}

		private static IniEntry Entry(string key, int value) => new IniEntry(key, value.ToString(Nf));

		/// <summary>
		/// "R" produces text that parses back to the same double, e.g. 0.1 is written as "0.1".
		/// </summary>
		private static IniEntry Entry(string key, double value) => new IniEntry(key, value.ToString("R", Nf));
	}
}
