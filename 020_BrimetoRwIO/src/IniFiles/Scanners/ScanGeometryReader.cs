/*
 * Parses a scanner-geometry settings file into a ScanGeometry and rejects files that are empty,
 * lack scanner data or contradict themselves. Sections are read in file order and dispatched by
 * name to parsers that all fill one shared ScanGeometry. Device sections merge into a Devices
 * array kept sorted by DeviceId, while every configuration section appends a new entry.
 * Cross-section rules are checked only after all sections are applied, because a device and its
 * matching configuration may appear in either order.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using static System.Globalization.NumberFormatInfo;

namespace Brimeto.Rw.IO.IniFiles.Scanners {
	public class ScanGeometryReader : IniStreamReader {
		/// <summary>
		/// Invariant culture keeps the decimal point fixed regardless of the machine's locale,
		/// matching what the writer emits.
		/// </summary>
		private static readonly System.Globalization.NumberFormatInfo Nf = InvariantInfo;

		/// <summary>
		/// Opens the file, parses it completely and disposes the reader before the result is
		/// returned.
		/// </summary>
		public static ScanGeometry Read(string filename) {
			using ScanGeometryReader reader = new ScanGeometryReader(filename);
			return reader.ReadScanGeometry();
		}

		internal ScanGeometryReader(Stream stream) : base(stream) {
		}

		internal ScanGeometryReader(string filename) : base(filename) {
		}

		internal ScanGeometry ReadScanGeometry() {
			// Devices is cleared right after construction so that the array holds only devices
			// created by scanner sections; a file without any leaves it null for the check below.
			ScanGeometry s = new ScanGeometry(new[] { new ScanGeometryDevice() }) {
				Devices = null
			};

			bool valid = false;
			foreach (IniSection section in ReadSections()) {
				ParseSection(section, s);
				// A file counts as having data if any section holds an entry, including sections
				// whose names ParseSection ignores.
				valid |= section.Count > 0;
			}

			if (!valid)
				throw new InvalidDataException("underlying stream contains no entries");

			if (s.Devices == null)
				throw new InvalidDataException("missing device data");

			if (s.Devices.Select(device => device.DeviceId).Distinct().ToArray().Length != s.NumberOfDevices)
				throw new InvalidDataException("Duplicate DeviceIds");

			// All devices must share one ScannerType. A ScannerCalibration section whose DeviceId
			// matches no Scanner section creates a device with the default type, which can fail
			// this check.
			if (s.Devices.Select(device => device.ScannerType).Distinct().ToArray().Length != 1)
				throw new NotSupportedException("different scanner types in a single file");

			// for all devices, check for a conflicting entry in configurations.
			if (s.Configurations == null)
				s.Configurations = System.Array.Empty<ScanGeometryDevice>();
			else if (s.Configurations.Length > 0)
				foreach (ScanGeometryDevice device in s.Devices) {
					// Only the first configuration with the device's ConfigName is compared; a
					// device without a matching configuration is accepted.
					ScanGeometryDevice config = s.Configurations.FirstOrDefault(f => f.ConfigName == device.ConfigName);
					if (config == null) continue;

					// A differing configuration is first given the device's serial number and
					// calibration values, so the returned configuration carries the device's
					// values for those. If Equals still reports a difference, the file is
					// rejected, naming the path when the stream is a FileStream.
					if (!config.Equals(device)) {
						config.ScannerSerialNo = device.ScannerSerialNo;
						config.ScannerCalibrationX = device.ScannerCalibrationX;
						config.ScannerCalibrationY = device.ScannerCalibrationY;
						config.ScannerCalibrationZ = device.ScannerCalibrationZ;
                        config.ScannerCalibrationDate = device.ScannerCalibrationDate;
                        
						if (!config.Equals(device)) {
							string filePath = this.BaseStream is System.IO.FileStream fs ?
                                fs.Name : string.Empty;
							throw new InvalidDataException($"Inconsistent {config.ConfigName} entry {filePath}");
						}
					}
				}

			return s;
		}

		private static void ParseSection(IniSection section, ScanGeometry s) {
			// Names match case-sensitively and unknown sections are skipped. The
			// ScannerCalibration case must stay above the Scanner case, since every
			// "ScannerCalibration…" name also starts with "Scanner".
			switch (section.Name) {
				case "General":
					ParseGeneral(section, s);
					break;
				case "Tower":
					ParseTower(section, s);
					break;
				case "Trolley":
					ParseTrolley(section, s);
					break;
				case "ScanSession":
					ParseScanSessionSection(section, s);
					break;
				case string scannerCalibration when scannerCalibration.StartsWith("ScannerCalibration", StringComparison.Ordinal):
					ParseScannerCalibrationSection(section, s);
					break;
				case string scanner when scanner.StartsWith("Scanner", StringComparison.Ordinal):
					ParseScannerSection(section, s);
					break;
				case string configuration when configuration.StartsWith("Configuration", StringComparison.Ordinal):
					ParseConfigurationSection(section, s);
					break;
			}
		}

		private static void ParseGeneral(IniSection section, ScanGeometry s) {
			s.FileCreationDate = ParseDate(section, "FileCreationDate");
			if (section.TryGetInt("StoredHashCode", out int storedHashCode))
				s.StoredHashCode = storedHashCode;
		}

		private static void ParseScannerSection(IniSection section, ScanGeometry s) {
			// Without a DeviceId key the id comes from the digits after "Scanner": "Scanner2"
			// gives 2, while "Scanner" or "ScannerA" give 0. Sections resolving to the same id
			// update one device, later keys overwriting earlier ones.
			if (!section.TryGetInt("DeviceId", out int deviceId)) {
				const string prefix = "Scanner";
				int startIndex = prefix.Length;
				if (!section.Name.StartsWith(prefix) ||
					section.Name.Length <= startIndex ||
					!int.TryParse(section.Name.Substring(startIndex), out deviceId))
					deviceId = 0;
			}

			ScanGeometryDevice scannerSetup = SafeGetDevice(s, deviceId);
			SetScanDevicePropertiesFromSection(section, scannerSetup);
		}

		private static void ParseScannerCalibrationSection(IniSection section, ScanGeometry s) {
			// The id is never taken from the section name here, so "ScannerCalibration2" without a
			// DeviceId key applies to device 0.
			if (!section.TryGetInt("DeviceId", out int deviceId))
				deviceId = 0;
			ScanGeometryDevice setup = SafeGetDevice(s, deviceId);
			setup.ScannerCalibrationDate = ParseDate(section, "ScannerCalibrationDate");
			setup.ScannerCalibrationX = section.GetDouble("ScannerCalibrationX", Nf);
			setup.ScannerCalibrationY = section.GetDouble("ScannerCalibrationY", Nf);
			setup.ScannerCalibrationZ = section.GetDouble("ScannerCalibrationZ", Nf);
		}

		private static void ParseConfigurationSection(IniSection section, ScanGeometry s) {
			if (!section.TryGetInt("DeviceId", out int deviceId))
				deviceId = 0;
			// Every configuration section adds a new entry, even when several share a DeviceId or
			// ConfigName.
			ScanGeometryDevice c = SafeAddConfiguration(s, deviceId);
			SetScanDevicePropertiesFromSection(section, c);
			// Calibration is optional in a configuration and is read only when its date key is
			// present.
			if (section.ContainsKey("ScannerCalibrationDate")) {
				c.ScannerCalibrationDate = ParseDate(section, "ScannerCalibrationDate");
				c.ScannerCalibrationX = section.GetDouble("ScannerCalibrationX", Nf);
				c.ScannerCalibrationY = section.GetDouble("ScannerCalibrationY", Nf);
				c.ScannerCalibrationZ = section.GetDouble("ScannerCalibrationZ", Nf);
			}
			// Without a ConfigName key the name is the text after the first dash: in
			// "Configuration1-Summer" the dash is at index 14, so length is 21 - 14 - 1 = 6,
			// giving "Summer". With no dash (index -1) or nothing after it, ConfigName stays null.
			if (c.ConfigName == null) {
				// configuration name from section name
				int ixDash = section.Name.IndexOf('-');
				int length = section.Name.Length - ixDash - 1;
				if (ixDash > 0 && length > 0)
					c.ConfigName = section.Name.Substring(ixDash + 1, length);
			}
		}

		private static void ParseTower(IniSection section, ScanGeometry s) {
			// Position and the three offsets are always read; the two angles and the joint length
			// are optional and otherwise keep what the ScanGeometry already holds.
			s.TowerPositionOnTrolley = section.GetEnum<ScanGeometry.TowerPosition>("TowerPositionOnTrolley");
			s.TowerDq = section.GetDouble("TowerDq", Nf);
			s.TowerDs = section.GetDouble("TowerDs", Nf);
			s.TowerDh = section.GetDouble("TowerDh", Nf);
			if (section.TryGetDouble("TowerJointAngle", Nf, out double v))
				s.TowerJointAngle = v;
			if (section.TryGetDouble("TowerHorizontalRotationAngle", Nf, out v))
				s.TowerHorizontalRotationAngle = v;
			if (section.TryGetDouble("TowerJointLength", Nf, out v))
				s.TowerJointLength = v;
		}

		private static void ParseTrolley(IniSection section, ScanGeometry s) {
			if (section.TryGetValue("TrolleySerialNo", out string str))
				s.TrolleySerialNo = str;
			if (section.TryGetValue("TrolleyFirmwareVersion", out str))
				s.TrolleyFirmwareVersion = str;

			s.TrolleyFixedDq = section.GetDouble("TrolleyFixedDq", Nf);
			s.TrolleyFixedDs = section.GetDouble("TrolleyFixedDs", Nf);
			s.TrolleyFixedDh = section.GetDouble("TrolleyFixedDh", Nf);

			s.TrolleyGaugeAdapterDq = section.GetDouble("TrolleyGaugeAdapterDq", Nf);

			s.TrolleyCenterDq = section.GetDouble("TrolleyCenterDq", Nf);
			s.TrolleyCenterDs = section.GetDouble("TrolleyCenterDs", Nf);
			s.TrolleyCenterDh = section.GetDouble("TrolleyCenterDh", Nf);
		}

		private static void ParseScanSessionSection(IniSection section, ScanGeometry s) {
			if (section.TryGetValue("ScanName", out string str))
				s.ScanName = str;
			if (section.TryGetValue("ScanMode", out str))
				s.ScanMode = str;
			if (section.TryGetValue("ScanQuality", out str))
				s.ScanQuality = str;
			if (section.TryGetValue("ScanDirection", out str))
				s.ScanDirection = (Core.Direction)System.Enum.Parse(typeof(Core.Direction), str);

			s.ScannerMechanicalAngleZ = section.GetDouble("ScannerMechanicalAngleZ", Nf);
			s.ScannerIntrinsicAngleZ = section.GetDouble("ScannerIntrinsicAngleZ", Nf);
			// A missing key becomes NaN, the same value the writer uses to leave this key out.
			s.ScannerIntrinsicCalibrationZ = section.TryGetDouble("ScannerIntrinsicCalibrationZ", Nf, out double v) ?
				v : double.NaN;
		}

		/// <summary>
		/// RoundtripKind restores the DateTimeKind recorded by the writer's "O" format.
		/// </summary>
		private static DateTime ParseDate(IniSection section, string key) =>
			DateTime.Parse(section[key], Nf, System.Globalization.DateTimeStyles.RoundtripKind);

		/// <summary>
		/// Returns the device with the given id, creating it on first use. The array is rebuilt
		/// sorted after each addition, so sections for ids 2 then 1 still yield devices ordered 1,
		/// 2.
		/// </summary>
		private static ScanGeometryDevice SafeGetDevice(ScanGeometry s, int deviceId) {
			if (s.Devices == null)
				s.Devices = System.Array.Empty<ScanGeometryDevice>();

			ScanGeometryDevice device = s.Devices.FirstOrDefault(f => f.DeviceId == deviceId);
			if (device != null)
				return device;

			device = new ScanGeometryDevice { DeviceId = deviceId };
			s.Devices = s.Devices.Append(device).OrderBy(o => o.DeviceId).ToArray();
			return device;
		}

		/// <summary>
		/// Always appends in file order; nothing is merged or deduplicated.
		/// </summary>
		private static ScanGeometryDevice SafeAddConfiguration(ScanGeometry s, int deviceId) {
			if (s.Configurations == null)
				s.Configurations = System.Array.Empty<ScanGeometryDevice>();

			ScanGeometryDevice c = new ScanGeometryDevice { DeviceId = deviceId };
			s.Configurations = s.Configurations.Append(c).ToArray();
			return c;
		}

		/// <summary>
		/// Shared by scanner and configuration sections; DeviceId is set by the caller. ConfigName,
		/// serial number and rotations change only when their keys exist, while ScannerType and the
		/// three offsets are read every time.
		/// </summary>
		private static void SetScanDevicePropertiesFromSection(IniSection section, ScanGeometryDevice d) {
			if (section.TryGetValue("ConfigName", out string str))
				d.ConfigName = str;
			d.ScannerType = section.GetEnum<ScannerType>("ScannerType");
			if (section.TryGetValue("ScannerSerialNo", out str))
				d.ScannerSerialNo = str;

			d.ScannerDq = section.GetDouble("ScannerDq", Nf);
			d.ScannerDs = section.GetDouble("ScannerDs", Nf);
			d.ScannerDh = section.GetDouble("ScannerDh", Nf);

			if (section.TryGetDouble("ScannerRotationX", Nf, out double v))
				d.ScannerRotationX = v;
			if (section.TryGetDouble("ScannerRotationY", Nf, out v))
				d.ScannerRotationY = v;
			if (section.TryGetDouble("ScannerRotationZ", Nf, out v))
				d.ScannerRotationZ = v;
		}
	}
}
