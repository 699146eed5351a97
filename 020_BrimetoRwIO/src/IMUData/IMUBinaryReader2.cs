/*
 * Parses a trolley IMU recording. The constructor reads header parts in sequence until the
 * raw-data marker, keeping each known part and collecting unknown parts as raw bytes, then peeks
 * at the first message to set the IMU frequency and builds a motion detector for it. ReadRaw walks
 * the fixed 114-byte messages, checking counter continuity and CRC, feeding the motion detector
 * and recording trigger signals as it goes. ReadData converts those messages into data points with
 * the odometer and gauge sensors. Leveling results and trigger signals are complete only after the
 * stream is read to its end, and CopyHeadersTo writes the kept header parts back out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.Trolleys.Sensors;
using Brimeto.Rw.Core.IMU;
using Brimeto.Rw.Core.IMU.BinaryHeaders;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.IMU.MotionDetection;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.VectorMath;
using FrequencyFilterType = Brimeto.Rw.Core.IMU.Models.Config.FrequencyFilterSettings.FilterType;

namespace Brimeto.Rw.IO.IMUData {
    /// <summary>
    /// This is the successor of the IMUBinaryReader class, this class reads
    /// metadata headers as well.
    /// </summary>
    public sealed class IMUBinaryReader2 : IDisposable {
        /// <summary>
        /// The constructor consumes the headers and ReadRaw consumes the messages, so both share
        /// this one read position.
        /// </summary>
        private readonly Stream _stream;
        /// <summary>
        /// Filled by OnLevelingAvailable while ReadRaw runs, and returned by GetExtraLevelingData.
        /// </summary>
        private readonly List<LevelingData> _intermittentLevelingData;
        /// <summary>
        /// Gets one entry per change of LastTriggerMs seen in ReadRaw.
        /// </summary>
        private readonly List<IMUTriggerSignal> _triggerSignals;
        private readonly MotionDetector _levelingDetector;
        /// <summary>
        /// Holds every unknown header part, re-encoded as big-endian id, size and body and
        /// concatenated in file order, so CopyHeadersTo can write them back byte for byte; null
        /// when there were none.
        /// </summary>
        private byte[] _unknownHeaderData;
        /// <summary>
        /// Each header part below stays null when the file does not contain it; in that case the
        /// properties fall back to null or default values.
        /// </summary>
        private readonly ImuBinaryMetadataHeader _metadata;
        private readonly ImuBinaryConfigMsgHeader _configMsg;
        private readonly ImuBinaryVersionInfosHeader _versionInfos;

        private readonly ImuBinaryLevelingHeader _levelingHeader;
        private readonly ImuBinaryFrequencyFilterConfigurationHeader _freqencyFilterHeader;
        private readonly ImuBinaryCalibrationHpHeader _calibrationDataHp;

        /// <summary>
        /// Without sensors, ReadRaw, the header properties and CopyHeadersTo still work, but
        /// ReadData and the Raw*2Metric methods throw.
        /// </summary>
        public IMUBinaryReader2(string filename)
            : this(filename, null, null) {
        }

        public IMUBinaryReader2(Stream stream)
            : this(stream, null, null) {
        }

        public IMUBinaryReader2(byte[] data, OdometerSensor odometerSensor, GaugeSensor gaugeSensor)
            : this(new MemoryStream(data), odometerSensor, gaugeSensor) {
        }

        /// <summary>
        /// The opened FileStream belongs to this instance and is closed by Dispose.
        /// </summary>
        public IMUBinaryReader2(string filename, OdometerSensor odometerSensor, GaugeSensor gaugeSensor)
            : this(new FileStream(filename, FileMode.Open, FileAccess.Read), odometerSensor, gaugeSensor, true) {
        }

        /// <summary>
        /// Reads all header parts at once, so the stream must be positioned at the first header
        /// part id; afterwards it sits at the first raw message.
        /// </summary>
        public IMUBinaryReader2(Stream stream, OdometerSensor odometerSensor, GaugeSensor gaugeSensor)
            : this(stream, odometerSensor, gaugeSensor, false) {
        }

        private IMUBinaryReader2(Stream stream, OdometerSensor odometerSensor, GaugeSensor gaugeSensor, bool ownsStream) {
            if (stream == null) {
                throw new ArgumentNullException();
            }
            if (!stream.CanRead) {
                throw new ArgumentException("cannot read from stream");
            }

            this._stream = stream;
            this.OdometerSensor = odometerSensor;
            this.GaugeSensor = gaugeSensor;
            this._intermittentLevelingData = new List<LevelingData>();
            this._triggerSignals = new List<IMUTriggerSignal>();

            try {
            // read headers
            ImuBinaryHeaderPartId partId;
            // Each part starts with a 4-byte big-endian id. Known parts have fixed sizes read by
            // the matching method, and the loop ends on the raw-data marker, which has no body.
            do {
                int size;
                partId = this.ReadHeaderPartId(out size);

                switch (partId) {
                    case ImuBinaryHeaderPartId.METADATA:
                        this._metadata = this.ReadMetadataHeader();
                        break;
                    case ImuBinaryHeaderPartId.CONFIG_MESSAGE:
                        this._configMsg = this.ReadConfigMsgHeader();
                        break;
                    case ImuBinaryHeaderPartId.VERSION_INFOS:
                        this._versionInfos = this.ReadVersionInfosHeader();
                        break;
                    case ImuBinaryHeaderPartId.LEVELING:
                        this._levelingHeader = this.ReadLevelingHeader();
                        break;
                    case ImuBinaryHeaderPartId.FREQUENCY_FILTER_CONFIGRUATION:
                        this._freqencyFilterHeader = this.ReadFrequencyFilterHeader();
                        break;
                    case ImuBinaryHeaderPartId.IMU_CALIBRATION_HP:
                        this._calibrationDataHp = this.ReadCalibrationDataHpHeader();
                        break;
                    case ImuBinaryHeaderPartId.IMU_RAWDATA:
                        break;
                    default:
                        // unknown header.. 
                        // (just skip it)
                        this.SkipUnknownHeader(size, (int)partId);
                        break;
                }
            } while (partId != ImuBinaryHeaderPartId.IMU_RAWDATA);


            // This runs after the headers, when the stream is at the first raw message; the motion
            // detector is configured from this frequency.
            this.ImuFrequency = this.PeekImuFrequencyFromFirstMessage();
            this._levelingDetector = FrequencyFilterSettings.CreateMotionDetector(this.ImuFrequency);
            // Leveling results reported by the detector during ReadRaw are collected by
            // OnLevelingAvailable.
            this._levelingDetector.LevelingAvailable += this.OnLevelingAvailable;
            } catch {
                if (ownsStream) {
                    stream.Dispose();
                }
                throw;
            }
        }

        public int ImuFrequency { get; }
        public OdometerSensor OdometerSensor { get; }
        public GaugeSensor GaugeSensor { get; }

        /// <summary>
        /// Gives default(DateTimeOffset) when the file has no metadata part.
        /// </summary>
        public DateTimeOffset MeasurementLineDateTime => this._metadata?.MeasurementLineDateTime ?? default(DateTimeOffset);

        public CalibrationDataHp CalibrationDataHp => this._calibrationDataHp?.Calibration;

        /// <summary>
        /// Built anew on each access from the config part; null when that part is missing.
        /// </summary>
        public ImuAlignmentData AlignmentData => (this._configMsg == null
            ? null
            : new ImuAlignmentData(this._configMsg.Location.Latitude, this._configMsg.Location.Longitude, this._configMsg.Height));

        /// <summary> may be null / not available </summary>
        public CalibrationData CalibrationData => this._metadata?.CalibrationData;

        public GeoLocation ConfigLocation => this._configMsg?.Location ?? default(GeoLocation);

        public double ConfigHeight => this._configMsg?.Height ?? 0;

        /// <summary>
        /// At the start of a measurement line, the imu is leveled by the various measurement devices
        /// in a static position. This method returns the computed "zero" / leveled state for the imu.
        /// </summary>
        public LevelingData LevelingData => this._levelingHeader?.LevelingData;

        /// <summary>
        /// False when the part is missing or its filter type is None.
        /// </summary>
        public bool IsFrequencyFiltering => this._freqencyFilterHeader != null && this._freqencyFilterHeader.Settings.Type != FrequencyFilterType.None;

        /// <summary>
        /// Never null: falls back to FrequencyFilterSettings.None when the part or its settings are
        /// missing.
        /// </summary>
        public FrequencyFilterSettings FrequencyFilterSettings => this._freqencyFilterHeader == null
            ? FrequencyFilterSettings.None
            : this._freqencyFilterHeader.Settings ?? FrequencyFilterSettings.None;

        public Version VersionHardware => this._versionInfos?.HardwareRevision;

        public Version VersionEmbedded => this._versionInfos?.EmbeddedVersion;

        public DateTimeOffset LinuxBuildDate => this._versionInfos?.LinuxBuildDate ?? default(DateTimeOffset);

        public Version VersionFirmware => this._versionInfos?.WebServiceVersion;

        /// <summary>
        /// The sensor check runs at the first enumeration, not at the call. Enumerating advances
        /// the shared stream, so messages already read are not produced again.
        /// </summary>
        public IEnumerable<TrolleyIMUDataPoint> ReadData() {
            var oSensor = this.OdometerSensor;
            var gSensor = this.GaugeSensor;
            if (oSensor == null || gSensor == null) {
                throw new InvalidOperationException("need odometer and gauge sensor");
            }
            foreach (var raw in this.ReadRaw()) {
                yield return DataPointFromRaw(raw, oSensor, gSensor);
            }
        }

        /// <summary>
        /// Hands each raw message to rawMsgCallback before yielding its converted point.
        /// </summary>
        public IEnumerable<TrolleyIMUDataPoint> ReadData(Action<ImuRawDataMessage> rawMsgCallback) {
            var oSensor = this.OdometerSensor;
            var gSensor = this.GaugeSensor;
            if (oSensor == null || gSensor == null) {
                throw new InvalidOperationException("need odometer and gauge sensor");
            }
            foreach (var raw in this.ReadRaw()) {
                rawMsgCallback(raw);
                yield return DataPointFromRaw(raw, oSensor, gSensor);
            }
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static TrolleyIMUDataPoint DataPointFromRaw(ImuRawDataMessage raw,
            OdometerSensor oSensor, GaugeSensor gSensor) {
            // Example: TimestampMs 12500 gives t = 12.5 s. The odometer value is negated and
            // passed as both the second and third argument of the point; the angles are taken over
            // unchanged and the position is left undefined.
            double t = raw.TimestampMs / 1000d;
            double o = -oSensor.FromRaw(raw.OdometerRaw);
            double s = gSensor.FromRaw(raw.GaugeRaw);
            double roll = raw.Roll;
            double pitch = raw.Pitch;
            double yaw = raw.Yaw;
            return new TrolleyIMUDataPoint(t, o, o, s, roll, pitch, yaw, Point3D.Undefined);
        }

        /// <summary>
        /// Reads the raw ImuRawDataMessage. While enumerating this collection, this instance keeps
        /// track of messages which are needed for further processing (for instance trigger signals,
        /// leveling calculation).<br />
        /// All messages are being CRC-16 checked and checked for correct message counter (discontinuation detection)
        /// </summary>
        public IEnumerable<ImuRawDataMessage> ReadRaw() {
            // Counter and trigger state start from the first message of this enumeration, so a new
            // call of ReadRaw restarts the checks at the current stream position.
            var first = true;
            var counter = int.MaxValue;
            var lastTriggerMs = int.MaxValue;
            var prev = default(ImuRawDataMessage);
            // Needs a stream with a known Length, and every message is 114 bytes.
            while (this._stream.Position < this._stream.Length) {
                var data = new byte[114];
                this._stream.ReadFully(data, 0, 114);

                var raw = new ImuRawDataMessage(data);

                if (first) {
                    first = false;
                    // The counter is set one below the message's value so the first check always
                    // passes. Example: a first counter of 500 sets 499, and ++ gives 500; the next
                    // message must then carry 501.
                    counter = raw.MessageCounter - 1;
                    lastTriggerMs = raw.LastTriggerMs;
                }

                // check message counter
                if (++counter != raw.MessageCounter) {
                    throw new InvalidDataException(
                        string.Format(NumberFormatInfo.InvariantInfo,
                            "message counter discontinued, expected {0} but got {1}",
                            counter, raw.MessageCounter));
                }

                // CRC-16 check
                var crc = Lci100N.Crc16(data, 16, data.Length - 2);
                if (raw.DataCrc != crc) {
                    throw new InvalidDataException(
                        string.Format(NumberFormatInfo.InvariantInfo, "CRC Error, expected 0x{0:X4} but got 0x{1:X4}",
                            crc, raw.DataCrc));
                }

                // Runs only for messages that passed both checks, and may raise LevelingAvailable.
                this._levelingDetector.Update(raw, false);

                var curTriggerMs = raw.LastTriggerMs;
                // lastTriggerMs starts at the first message's value, so the first message never
                // adds a trigger and prev is always a real message here. The signal is
                // interpolated between the previous message and the current one.
                if (curTriggerMs != lastTriggerMs) {
                    var trigSignal = IMUTriggerSignal.InterpolateFrom(prev, raw);
                    this._triggerSignals.Add(trigSignal);
                    lastTriggerMs = curTriggerMs;
                }

                prev = raw;
                // Yields after the side effects, so the data gathered so far covers every message
                // already returned.
                yield return raw;
            }
        }

        /// <summary> must not be called inside raw data enumeration </summary>
        public double RawOdometer2Metric(int odometerRaw) {
            // Uses the same conversion and sign as the odometer in DataPointFromRaw.
            return -(this.OdometerSensor
                     ?? throw new InvalidOperationException("Odometer sensor not available (null)"))
                .FromRaw(odometerRaw);
        }

        /// <summary> must not be called inside raw data enumeration </summary>
        public double RawGauge2Metric(int gaugeRaw) {
            return (this.GaugeSensor ?? throw new InvalidOperationException("Gauge sensor not available (null)"))
                .FromRaw(gaugeRaw);
        }

        public IEnumerable<LevelingData> GetExtraLevelingData() {
            // Leveling data is gathered only during ReadRaw, so the list is complete only once the
            // stream is at its end.
            if (this._stream.Position < this._stream.Length) {
                throw new InvalidOperationException("stream has not been read fully.");
            }
            return this._intermittentLevelingData;
        }

        public IMUTriggerSignal[] GetTriggerSignals() {
            if (this._stream.Position < this._stream.Length) {
                throw new InvalidOperationException("stream has not been read fully.");
            }
            // Returns a copy, so later reads do not change it.
            return this._triggerSignals.ToArray();
        }

        /// <summary>
        /// Disposes the underlying stream, including a stream the caller passed in.
        /// </summary>
        public void Dispose() {
            this._stream.Dispose();
        }

        /// <summary>
        /// Writes the kept header parts in fixed order, known parts first and unknown parts last,
        /// each as produced by its GetBytes. It does not write the raw-data marker; callers write
        /// that before the messages.
        /// </summary>
        public void CopyHeadersTo(Stream destination) {
            if (destination == null) {
                throw new ArgumentNullException();
            }

            var meta = this._metadata;
            if (meta != null) {
                var data = meta.GetBytes();
                destination.Write(data, 0, data.Length);
            }

            var configMsg = this._configMsg;
            if (configMsg != null) {
                var data = configMsg.GetBytes();
                destination.Write(data, 0, data.Length);
            }

            var versionInfos = this._versionInfos;
            if (versionInfos != null) {
                var data = versionInfos.GetBytes();
                destination.Write(data, 0, data.Length);
            }

            var leveling = this._levelingHeader;
            if (leveling != null) {
                var data = leveling.GetBytes();
                destination.Write(data, 0, data.Length);
            }

            var freqFilter = this._freqencyFilterHeader;
            if (freqFilter != null) {
                var data = freqFilter.GetBytes();
                destination.Write(data, 0, data.Length);
            }

            var imuCalib = this._calibrationDataHp;
            if (imuCalib != null) {
                var data = imuCalib.GetBytes();
                destination.Write(data, 0, data.Length);
            }

            var unknown = this._unknownHeaderData;
            if (unknown != null) {
                destination.Write(unknown, 0, unknown.Length);
            }
        }

        private ImuBinaryHeaderPartId ReadHeaderPartId(out int size) {
            var buffer = new byte[4];

            this._stream.ReadFully(buffer, 0, 4);
            var partId = (ImuBinaryHeaderPartId)BigEndian.Int32(buffer, 0);

            // Known parts have a fixed body length, so they carry no size field; any other id is
            // followed by a 4-byte big-endian size.
            if (partId == ImuBinaryHeaderPartId.METADATA ||
                partId == ImuBinaryHeaderPartId.CONFIG_MESSAGE ||
                partId == ImuBinaryHeaderPartId.VERSION_INFOS ||
                partId == ImuBinaryHeaderPartId.LEVELING ||
                partId == ImuBinaryHeaderPartId.FREQUENCY_FILTER_CONFIGRUATION ||
                partId == ImuBinaryHeaderPartId.IMU_CALIBRATION_HP ||
                partId == ImuBinaryHeaderPartId.IMU_RAWDATA) {
                size = 0;
            } else {
                this._stream.ReadFully(buffer, 0, 4);
                size = BigEndian.Int32(buffer, 0);
            }

            return partId;
        }

        private ImuBinaryMetadataHeader ReadMetadataHeader() {
            var buffer = new byte[32];
            this._stream.ReadFully(buffer, 0, 32);
            return new ImuBinaryMetadataHeader(buffer);
        }

        private ImuBinaryConfigMsgHeader ReadConfigMsgHeader() {
            var buffer = new byte[20];
            this._stream.ReadFully(buffer, 0, 20);
            return new ImuBinaryConfigMsgHeader(buffer);
        }

        private ImuBinaryVersionInfosHeader ReadVersionInfosHeader() {
            var buffer = new byte[32];
            this._stream.ReadFully(buffer, 0, 32);
            return new ImuBinaryVersionInfosHeader(buffer);
        }

        private ImuBinaryLevelingHeader ReadLevelingHeader() {
            var buffer = new byte[232];
            this._stream.ReadFully(buffer, 0, 232);
            return new ImuBinaryLevelingHeader(buffer);
        }

        private ImuBinaryFrequencyFilterConfigurationHeader ReadFrequencyFilterHeader() {
            var buffer = new byte[17];
            this._stream.ReadFully(buffer, 0, 17);
            return new ImuBinaryFrequencyFilterConfigurationHeader(buffer);
        }

        private ImuBinaryCalibrationHpHeader ReadCalibrationDataHpHeader() {
            var size = 480;
            var buffer = new byte[size];
            this._stream.ReadFully(buffer, 0, size);
            return new ImuBinaryCalibrationHpHeader(buffer);
        }

        private void SkipUnknownHeader(int size, int partId) {
            // The upper bound keeps size + 8 from overflowing int.
            if (size < 0 || size > int.MaxValue - 8) {
                throw new InvalidDataException(
                    string.Format(NumberFormatInfo.InvariantInfo,
                        "invalid size {0} of header part {1}", size, partId));
            }
            // This check is possible only when the stream can seek, because it needs Length.
            if (this._stream.CanSeek && size > this._stream.Length - this._stream.Position) {
                throw new InvalidDataException(
                    string.Format(NumberFormatInfo.InvariantInfo,
                        "size {0} of header part {1} exceeds remaining stream length", size, partId));
            }
            // Id and size are written back in front of the body so the bytes match the part as it
            // appeared in the file.
            var data = new byte[size + 8];
            BigEndian.WriteInt32(data, 0, partId);
            BigEndian.WriteInt32(data, 4, size);
            this._stream.ReadFully(data, 8, size);

            // Each further unknown part is appended by copying both arrays into a new one.
            if (this._unknownHeaderData == null) {
                this._unknownHeaderData = data;
            } else {
                var currLength = this._unknownHeaderData.Length;
                var appended = new byte[currLength + data.Length];
                Array.Copy(this._unknownHeaderData, 0, appended, 0, currLength);
                Array.Copy(data, 0, appended, currLength, data.Length);
                this._unknownHeaderData = appended;
            }
        }

        /// <summary>
        /// Peeks at the GyroIntagralTime property of the first ImuRawDataMessage and
        /// returns the IMU frequency in Hertz (200 or 400).
        /// To avoid mistakes default value 200 is returned when failed
        /// </summary>
        private int PeekImuFrequencyFromFirstMessage() {
            // This value is returned when reading or parsing the first message throws.
            var def = 200;
            try {
                var posBackup = (int)this._stream.Position;
                var data = new byte[114];
                this._stream.ReadFully(data, 0, 114);

                var raw = new ImuRawDataMessage(data);
                // The result is rounded to a multiple of 10 Hz. Example: GyroIntegralTime 0.005 s
                // gives .1 / 0.005 = 20, times 10 = 200; 0.0025 s gives 400.
                def = ((int)Math.Round(.1 / raw.GyroIntegralTime) * 10);

                // need stream to be seekable for this
                if (this._stream.CanSeek) {
                    // Steps back so ReadRaw starts at this same message.
                    this._stream.Seek(-114, SeekOrigin.Current); 
                }
            } catch (Exception e) {
                Debug.Print(e.Message);
            }
            return def;
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void OnLevelingAvailable(object sender, LevelingAvailableEventArgs args) {
            Debug.Print("Leveling available: {0}", args.Leveling);
            this._intermittentLevelingData.Add(args.Leveling);
        }
    }
}
