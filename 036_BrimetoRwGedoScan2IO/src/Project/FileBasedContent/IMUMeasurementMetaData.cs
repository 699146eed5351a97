/*
 * Describes one IMU trolley run as Newtonsoft.Json metadata stored next to a binary file with the
 * same base name and the extension .imu. TryCreate assembles a run from the office database by
 * concatenating the raw blobs of its measurement lines into one in-memory byte array, which
 * WriteMetaData later saves beside the JSON. LoadMetaData reads the JSON and only prepares a lazy
 * load of the binary, which happens on the first access to MLine or ImuData. Disabled measurement
 * sections are left out of the point list, and the last enabled section bounds the returned IMU
 * samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.IMU;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.Trolleys.Sensors;
using Brimeto.Rw.Core.IMU.Models;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoOffice.DbAdapter;
using Brimeto.Rw.IO.IMUData;

namespace Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent
{
    public class IMUMeasurementMetaData
    {
        private static readonly ILog Logger = LogManager.GetLogger("IMUMeasurementMetaData");

        /// <summary>
        /// Set only by InitializeFromJson, so MLine, ImuData and ToString on a defined instance
        /// need an object that came from LoadMetaData; objects from TryCreate leave it null.
        /// </summary>
        [JsonIgnore]
        private Lazy<IMUBinaryData> _imuData;

        /// <summary>
        /// Set only on the TryCreate path; WriteMetaData writes it to the .imu file, while
        /// instances loaded from JSON keep it null and never rewrite the binary.
        /// </summary>
        [JsonIgnore]
        private byte[] _imuBinaryData;

        /// <summary>
        /// Returns NoData for a missing context and JobNotFound for a missing measurement. It
        /// returns FailedToLoad when no bytes were collected, otherwise FullyLoaded, or
        /// PartiallyLoaded when an invalid line or a read exception stopped the loop early.
        /// Example: lines A, B, C with B invalid give one section from A and PartiallyLoaded.
        /// metaData is set only for the last two results.
        /// </summary>
        public static ImuContentStatus TryCreate(OfficeImuDbContext context, DbMeasurement measurement, out IMUMeasurementMetaData metaData)
        {
            metaData = null;
            if (context is null)
            {
                return ImuContentStatus.NoData;
            }

            if (measurement is null)
            {
                return ImuContentStatus.JobNotFound;
            }

            var jobName = measurement.Name;
            var sections = new List<IMUMeasurementSection>(measurement.Lines.Length);
            byte[] imuBinaryData;

            OdometerSensor odometerSensor = null;
            GaugeSensor gaugeSensor = null;
            var firstStartChainage = 0.0;
            var chainageDirection = Direction.Forward;
            ImuContentStatus status = ImuContentStatus.FullyLoaded;
            string serialNumber = null;
            using (var ms = new MemoryStream())
            {
                var isFirstLineLoaded = true;
                for (int index = 0; index < measurement.Lines.Length; index++)
                {
                    var measurementLine = measurement.Lines[index];
                    // last line is sometimes a line of zero length -> skip it
                    if (measurementLine.IsZeroLengthLine && index == measurement.Lines.Length - 1)
                    {
                        continue;
                    }

                    // The first invalid line ends the loop, so valid lines after it are dropped as
                    // well, not skipped one by one.
                    if (!measurementLine.IsValid)
                    {
                        status = ImuContentStatus.PartiallyLoaded;
                        break;
                    }

                    // The section is added only after its blob was read without exception, so a
                    // failing line contributes no section.
                    IMUMeasurementSection section = new IMUMeasurementSection
                    {
                        Points = measurementLine.Points.Select(s => s.ImuPoint).ToArray()
                    };
                    var lineStart = ms.Length;
                    try
                    {
                        using (var binaryReader = context.ReadImuRawDataBlob(measurementLine))
                        {
                            // Only the first line whose blob opens supplies the sensors, start
                            // chainage, direction and serial number and writes the stream headers;
                            // later lines append only their raw records.
                            if (isFirstLineLoaded)
                            {
                                odometerSensor = binaryReader.OdometerSensor;
                                gaugeSensor = binaryReader.GaugeSensor;
                                firstStartChainage = measurementLine.Chainage;
                                chainageDirection = measurementLine.ChainageDirection;

                                serialNumber = context.GetImuSerialNumber(measurementLine);

                                binaryReader.CopyHeadersTo(ms);
                                byte[] buf = new byte[4];
                                BigEndian.WriteInt32(buf, 0, 161);
                                ms.Write(buf, 0, 4);
                                isFirstLineLoaded = false;
                            }

                            foreach (var imuRawData in binaryReader.ReadRaw())
                            {
                                // Each raw record contributes exactly the first 114 bytes of its
                                // buffer, so the binary is the header block, then a four-byte
                                // big-endian value, then fixed-size records from all loaded lines
                                // in order.
                                ms.Write(imuRawData.GetBytesRef(), 0, 114);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        status = ImuContentStatus.PartiallyLoaded;
                        ms.SetLength(lineStart);
                        Logger.Error($"Caught an exception while reading raw data of measurement {measurementLine.MeasurementName} line {measurementLine.Id}. Message: {exception.Message}");
                        break;
                    }

                    sections.Add(section);
                }
                imuBinaryData = ms.ToArray();
            }

            // No loaded line at all, for example when the only line is a trailing zero-length
            // line, leaves the stream empty, and no metadata is created.
            if (imuBinaryData.Length == 0)
            {
                return ImuContentStatus.FailedToLoad;
            }

            var refGauge = context.ReadReferenceGauge();
            var baseCant = context.ReadBaseCant();
            var alignment = context.GetIMUSettings();
            // The line id is always 0 and the job id is the database measurement id; reference
            // gauge, base cant and alignment come from the context, not from the lines.
            metaData = new IMUMeasurementMetaData(
                0, jobName, measurement.Id, firstStartChainage, chainageDirection, refGauge, baseCant,
                odometerSensor, gaugeSensor, alignment, serialNumber, measurementSections: sections.ToArray());
            metaData.InitializeForImportOnly(imuBinaryData);

            RemoveReferencesFromLoadedData(metaData);
            return status;
        }

        /// <summary>
        /// Returns null when the file is missing or deserializes to null; malformed JSON surfaces
        /// as an exception from Newtonsoft.Json instead.
        /// </summary>
        public static IMUMeasurementMetaData LoadMetaData(string jsonFilename)
        {
            Logger.InfoFormat("Trying to load Imu metadata from file {0}", jsonFilename);
            if (!File.Exists(jsonFilename))
            {
                Logger.ErrorFormat("Imu meta data file {0} does not exist", jsonFilename);
                return null;
            }

            IMUMeasurementMetaData data;
            using (var reader = new StreamReader(jsonFilename))
            using (var jsonReader = new JsonTextReader(reader))
            {
                var serializer = new JsonSerializer();
                data = serializer.Deserialize<IMUMeasurementMetaData>(jsonReader);
                if (data is null)
                {
                    Logger.ErrorFormat("Imu meta data file {0} is corrupted", jsonFilename);
                    return null;
                }
            }

            data.InitializeFromJson(jsonFilename);
            RemoveReferencesFromLoadedData(data);

            Logger.Info("Imu meta data created successfully.");
            return data;
        }

        /// <summary>
        /// Resets HeightReference and PositionReference of every point in every section, disabled
        /// ones included, to Side.Back. Both TryCreate and LoadMetaData call it, so stored
        /// reference sides never survive loading.
        /// </summary>
        private static void RemoveReferencesFromLoadedData(IMUMeasurementMetaData data)
        {
            if (data.MeasurementSections is null)
            {
                return;
            }

            foreach (var section in data.MeasurementSections)
            {
                foreach (var point in section.Points)
                {
                    point.HeightReference = Side.Back;
                    point.PositionReference = Side.Back;
                }
            }
        }

        /// <summary>
        /// Newtonsoft.Json builds the object through this constructor and matches JSON property
        /// names to parameter names without regard to case, so renaming a parameter breaks reading
        /// existing files. points and codes are filled from JSON that carries Points and Codes
        /// instead of MeasurementSections.
        /// </summary>
        [JsonConstructor]
        public IMUMeasurementMetaData(
            int lineId, string jobName, int jobId, double chainage, Direction chainageDirection,
            double referenceGauge, double baseCant,
            OdometerSensor odometerSensor, GaugeSensor gaugeSensor, ImuAlignmentData alignment = null,
            string imuSerialNumber = null, MeasurementPoint[] points = null, string[] codes = null,
            IMUMeasurementSection[] measurementSections = null)
        {
            JobID = jobId;
            JobName = jobName;
            LineId = lineId;
            Chainage = chainage;
            ChainageDirection = chainageDirection;
            GaugeSensor = gaugeSensor;
            OdometerSensor = odometerSensor;

            ReferenceGauge = referenceGauge;
            BaseCant = baseCant;

            Alignment = alignment;
            ImuSerialNumber = imuSerialNumber;

            // Without sections, the points and codes are converted into one section; if both are
            // absent too, that section has an empty point array.
            measurementSections ??= ConvertFromOldFormat(points ?? Array.Empty<MeasurementPoint>(), codes ?? Array.Empty<string>());
            MeasurementSections = measurementSections;
        }

        private IMUMeasurementSection[] ConvertFromOldFormat(MeasurementPoint[] oldPoints, string[] oldCodes)
        {
            // Points and codes are paired by index and truncated to the shorter array: 5 points
            // with 4 codes give 4 point infos.
            var length = Math.Min(oldPoints.Length, oldCodes.Length);
            var points = new IMUPointInfo[length];
            for (var i = 0; i < length; i++)
            {
                var mp = oldPoints[i];
                var code = oldCodes[i];

                points[i] = new IMUPointInfo(mp.PointNo, mp.Type, mp.TimestampMs, code, mp.OdometerRaw, mp.Inclination);
            }

            return new[]
            {
                new IMUMeasurementSection
                {
                    Points = points
                }
            };
        }

        private void InitializeForImportOnly(byte[] imuBinaryData)
        {
            _imuBinaryData = imuBinaryData;
        }

        private void InitializeFromJson(string jsonFilename)
        {
            var imuBinaryFile = GetImuBinaryFileName(jsonFilename);
            // ExecutionAndPublication runs the loader at most once across threads. A thrown
            // exception such as the FileNotFoundException is cached and rethrown on every later
            // access, so a binary placed afterwards is not picked up by the same instance.
            _imuData = new Lazy<IMUBinaryData>(() => LazyLoadFromFile(imuBinaryFile), LazyThreadSafetyMode.ExecutionAndPublication);
        }

        [JsonIgnore]
        public IMUMeasurementLineInfo MLine
        {
            // Each access builds a new line info from the enabled sections' points and the loaded
            // levelings and calibration; the first access triggers the binary load.
            get
            {
                var imuData = _imuData.Value;
                return new IMUMeasurementLineInfo(GetImuPoints(), imuData.Levelings, imuData.Calibration);
            }
        }

        [JsonIgnore]
        public IEnumerable<TrolleyIMUDataPoint> ImuData
        {
            get
            {
                // Requires at least one enabled section, otherwise Last throws. The last point's
                // TimestampMs is divided by 1000 to compare with the sample TimeStamp: a value of
                // 125000 keeps samples up to 125.0. The query is deferred, so filtering runs on
                // each enumeration, and each kept sample is re-wrapped with Point3D.Undefined.
                var imuData = _imuData.Value;
                var lastSection = MeasurementSections.Last(l => !l.IsDisabled);
                var lastTimeStamp = lastSection.GetLastTimeStampSeconds() / 1000.0;
                return imuData.Data.Where(w => w.TimeStamp <= lastTimeStamp).Select(s => new TrolleyIMUDataPoint(s, Point3D.Undefined));
            }
        }

        /// <summary>
        /// Measurement Line Id. Starting with 0 for the 1st measurement line.
        /// </summary>
        public int LineId { get; }

        public string JobName { get; }

        public int JobID { get; }

        /// <summary>
        /// Gets the measurement chainage.
        /// </summary>
        public double Chainage { get; }

        public Direction ChainageDirection { get; }

        public double ReferenceGauge { get; }

        public double BaseCant { get; }

        public OdometerSensor OdometerSensor { get; }

        public GaugeSensor GaugeSensor { get; }

        public string ImuSerialNumber { get; }

        public ImuAlignmentData Alignment { get; }

        [Obsolete("use MeasurementSections instead")]
        public MeasurementPoint[] Points { get; set; }

        [Obsolete("use MeasurementSections instead")]
        public string[] Codes { get; set; }

        /// <summary>
        /// The array is get-only, but its sections are mutable; IsDisabled changes made through it
        /// directly affect MLine, ImuData and the section counts.
        /// </summary>
        public IMUMeasurementSection[] MeasurementSections { get; }


        public IMUDataProcessor CreatePreviewDataProcessor(double trackPointMinDistance)
        {
            // The minimum distance is a static member of IMUDataProcessor, so it is shared across
            // the process and is set before the preview is built; reading ImuData and MLine here
            // also loads the binary on first use.
            IMUDataProcessor.IMUTrackPointMinDistance = trackPointMinDistance;
            return IMUDataProcessor.PreviewTrajectory(ImuData, MLine, ReferenceGauge, BaseCant);
        }

        public int GetActiveSectionsCount()
        {
            return MeasurementSections.Count(c => !c.IsDisabled);
        }

        /// <summary>
        /// Succeeds only with at least two enabled sections, so a sole enabled section is never
        /// returned: with A, B and C enabled it returns C, and with only A enabled it returns
        /// false.
        /// </summary>
        public bool TryGetLastOptionalActiveSection(out IMUMeasurementSection last)
        {
            var optionalSections = MeasurementSections.Where(w => !w.IsDisabled).ToArray();
            if (optionalSections.Length < 2)
            {
                last = null;
                return false;
            }

            last = optionalSections[optionalSections.Length - 1];
            return true;
        }

        public void EnableAllSections()
        {
            foreach (var section in MeasurementSections)
            {
                section.IsDisabled = false;
            }
        }

        /// <summary>
        /// Uses non-short-circuit &amp; so every check runs. JobID 0 passes, while ReferenceGauge
        /// must exceed 0.5 and BaseCant 0.1, so a cant of 0.05 makes the object undefined and
        /// blocks WriteMetaData.
        /// </summary>
        public bool IsDefined()
        {
            return !string.IsNullOrEmpty(JobName)
                   & JobID >= 0
                   & ReferenceGauge > 0.5
                   & BaseCant > 0.1;
        }

        public void WriteMetaData(string jsonFilename)
        {
            if (!IsDefined())
            {
                throw new InvalidOperationException("Can not store incomplete IMUMeasurementMetaData object.");
            }

            Logger.InfoFormat("Writing IMU meta data and binary blob...");
            // The JSON is written first and overwrites an existing file. The binary follows only
            // when this instance came from TryCreate, so loaded instances never write the .imu
            // file.
            using (var sw = new StreamWriter(jsonFilename))
            using (var writer = new JsonTextWriter(sw))
            {
                writer.Formatting = Formatting.Indented;
                var serializer = new JsonSerializer();
                serializer.Serialize(writer, this);
            }

            if (_imuBinaryData is null)
            {
                return;
            }

            var fname = GetImuBinaryFileName(jsonFilename);
            File.WriteAllBytes(fname, _imuBinaryData);
        }

        public override string ToString()
        {
            if (!IsDefined())
            {
                return string.Empty;
            }

            // For a defined instance this reads MLine, which loads the binary on first use, and
            // shows the first and last point numbers of the enabled sections.
            return $"{JobName} : {MLine.Points[0].PointNo}->{MLine.Points.Last().PointNo}";
        }

        private IMUBinaryData LazyLoadFromFile(string imuBinaryFile)
        {
            Logger.InfoFormat("Lazy load binary IMU data from '{0}'...", imuBinaryFile);
            if (!File.Exists(imuBinaryFile))
            {
                throw new FileNotFoundException("Cannot find the imu binary file");
            }

            var imuBinaryData = IMUBinaryData.Load(imuBinaryFile, OdometerSensor, GaugeSensor);
            Logger.Info("Lazy load binary IMU data finished.");

            return imuBinaryData;
        }

        private List<IMUPointInfo> GetImuPoints()
        {
            // Takes enabled sections only, in section order; a section with null Points
            // contributes nothing.
            return MeasurementSections
                .Where(w => !w.IsDisabled)
                .SelectMany(s => s.Points ?? Array.Empty<IMUPointInfo>()).ToList();
        }

        private static string GetImuBinaryFileName(string jsonFileName)
        {
            // Example: data/run1.json maps to data/run1.imu. For a bare file name the directory is
            // empty and Path.Combine returns just the new name, so run1.json maps to run1.imu.
            var directoryName = Path.GetDirectoryName(jsonFileName);
            var fileName = Path.GetFileNameWithoutExtension(jsonFileName) + ".imu";
            return Path.Combine(directoryName, fileName);
        }

        public void UpdateMeasurementPauseOffset(IMUPointInfo clone, double newOffset)
        {
            // Searches all sections, disabled ones included, and changes the first stored point
            // whose TimestampMs equals the clone's, not the clone itself; no match throws with the
            // clone's text.
            var found = MeasurementSections.SelectMany(s => s.Points ?? Array.Empty<IMUPointInfo>())
                .FirstOrDefault(f => f.TimestampMs == clone.TimestampMs) ?? throw new InvalidOperationException(clone.ToString());
            // The invariant culture stores 2.5 as "2.5" in every locale.
            found.Code = newOffset.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// One run section with its points and a disabled flag; disabled sections stay in
    /// MeasurementSections and are still written, but they are left out of processing.
    /// </summary>
    public class IMUMeasurementSection
    {
        public IMUPointInfo[] Points { get; set; }

        public bool IsDisabled { get; set; }

        /// <summary>
        /// Returns the last point's TimestampMs, or 0 when Points is null or empty; ImuData divides it by
        /// 1000.
        /// </summary>
        public int GetLastTimeStampSeconds()
        {
            if (Points == null || Points.Length == 0)
            {
                return 0;
            }
            return Points[Points.Length - 1].TimestampMs;
        }

        public override string ToString()
        {
            // Leading underscores are removed: points _12 and __30 give "12 ➔ 30"; null or empty
            // points give "?".
            if (Points == null || Points.Length == 0)
            {
                return "?";
            }

            var start = Points[0].PointNo.TrimStart('_');
            var end = Points[Points.Length - 1].PointNo.TrimStart('_');
            return start + " ➔ " + end;
        }
    }

}
