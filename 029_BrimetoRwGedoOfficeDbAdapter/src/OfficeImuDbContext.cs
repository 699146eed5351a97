/*
 * Opens one SQLite connection to an existing database file and answers every request with
 * parameterized SQL on that shared connection. ReadJobs is the main path: it groups job and line
 * rows into DbMeasurement objects and loads each line's points through ReadPoints. Callers then
 * pass those lines or points to the raw-data, profiler, GNSS and total-station readers to get byte
 * blobs, coordinates and 3D offsets. Several readers first look up the reference gauge in the
 * settings table, so a missing 'gauge' entry makes them throw. The enumerating readers are lazy
 * and keep a data reader open until enumeration ends, and the instance must be disposed to close
 * the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices;
using Brimeto.Rw.Core.Devices.Adapters;
using Brimeto.Rw.Core.Devices.GNSS;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Devices.IMU.Processing.WithGnss;
using Brimeto.Rw.Core.Devices.Prisms;
using Brimeto.Rw.Core.Devices.Totalstations;
using Brimeto.Rw.Core.Devices.Tribrachs;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Devices.Trolleys.Sensors;
using Brimeto.Rw.Core.IMU.Models.Config;
using Brimeto.Rw.Core.IMU.Models.Measurements;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoOffice.DbAdapter.Internal;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.IO.IMUData;

namespace Brimeto.Rw.GedoOffice.DbAdapter
{
    /// <summary>
    ///     Implementation for a GEDO Office IMU database
    /// </summary>
    public sealed class OfficeImuDbContext : IDisposable
    {
        /// <summary>
        /// Appended to the connection string as the Version key, so "Data Source=&lt;full
        /// path&gt;;Version=3;" is what SQLiteConnection receives.
        /// </summary>
        private const string SqLiteVersion = "3";
        /// <summary>
        /// Opened once in the constructor and shared by every query. ReadJobs runs ReadPoints while
        /// its own reader is still open on this same connection. It is released only by Dispose.
        /// </summary>
        private readonly SQLiteConnection _connection;

        /// <summary>
        ///     Initialize object and open connection
        /// </summary>
        /// <param name="filename">Filename of the database</param>
        public OfficeImuDbContext(string filename, bool loadHeightAndPositionReferences)
        {
            // Stored before the file check, so it is set even when construction then throws;
            // ReadPoints reads it on every row to decide whether the two reference columns are
            // used.
            LoadHeightAndPositionReferences = loadHeightAndPositionReferences;
            // FullName resolves a relative filename against the current directory, and that
            // absolute path goes into both the exception message and the connection string.
            var fileInfo = new FileInfo(filename);
            if (!fileInfo.Exists)
                throw new System.IO.FileNotFoundException(fileInfo.FullName);

            // Captured once from the file system at construction; later writes, including
            // UpdatePauseOffset, do not refresh this value.
            LastModifiedUtc = fileInfo.LastWriteTimeUtc;
            // The file is known to exist at this point, so Open below attaches to that file rather
            // than starting an empty database under a mistyped name.
            var connectionString = "Data Source=" + fileInfo.FullName + ";Version=" + SqLiteVersion + ";";

            // The connection is constructed and opened in the constructor; any open failure
            // propagates to the caller and leaves no instance to dispose.
            _connection = new SQLiteConnection(connectionString);
            Logger.InfoFormat("Connect {0}", connectionString);
            // Every public reader assumes this connection is already open, which is why it is
            // opened here instead of lazily per query.
            _connection.Open();
            Logger.Info("Connection established");
        }

        /// <summary>
        /// File write time in UTC, distinct from TryGetDateTimeOfLastEdit, which derives a time
        /// from point timestamps stored inside the database.
        /// </summary>
        public DateTimeOffset LastModifiedUtc { get; }
        /// <summary>
        /// When false, ReadPoints leaves HeightReference and PositionReference unset on every
        /// IMUPointInfo.
        /// </summary>
        public bool LoadHeightAndPositionReferences { get; }

        /// <summary>
        ///     Read GEDO program versions
        /// </summary>
        /// <exception cref="DataException">Database does not hold version information</exception>
        /// <returns>Key-value-pairs with program name and version</returns>
        public IEnumerable<KeyValuePair<string, Version>> EnumerateProgramVersions()
        {
            // Runs only when the caller starts enumerating, because the method is an iterator;
            // nothing is queried at the call itself.
            using (var cmd = new SQLiteCommand("SELECT p.sw as 'App', p.vs as 'Version' FROM pro_ver AS p", _connection))
            {
                Log("Read Program Versions", cmd);

                using (var r = cmd.ExecuteReader())
                {
                    // Thrown on the first MoveNext, not when EnumerateProgramVersions is called,
                    // so a caller that never enumerates never sees it.
                    if (!r.HasRows) throw new DataException("no program versions found in DB (pro_ver empty)");

                    while (r.Read())
                    {
                        var app = r.GetString(0);
                        var version = r.GetString(1);
                        // Cuts everything from the first space onward, so a stored "2.4.1 build"
                        // becomes "2.4.1" before parsing.
                        if (version.Contains(' '))
                            version = version.Substring(0, version.IndexOf(' '));

                        // Version.Parse needs two to four numeric components, so a value like "2"
                        // or "2.x" throws and ends the enumeration at that row.
                        var v = Version.Parse(version);

                        yield return new KeyValuePair<string, Version>(app, v);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the largest ts in gimp and returns it as a UTC DateTimeOffset, or false with
        /// MinValue when no usable value exists.
        /// </summary>
        public bool TryGetDateTimeOfLastEdit(out DateTimeOffset lastModified)
        {
            // read max timestamp from ims points
            using (var cmd = new SQLiteCommand("SELECT MAX(ts) FROM gimp", _connection))
            {
                // The command is passed only for the null check in Log; the SQL text itself is not
                // written to the log.
                Log("Read last timestamp", cmd);
                // On an empty gimp table MAX yields NULL, which ExecuteScalar returns as DBNull
                // and which fails the long pattern match below.
                var obj = cmd.ExecuteScalar();
                // SQLite integer results come back as long, so any other stored type, such as a
                // real or text value, also takes the false path.
                if (!(obj is long millisecond))
                {
                    lastModified = DateTimeOffset.MinValue;
                    return false;
                }

                // The long is used directly as the tick count with a zero offset, so the value is
                // interpreted in UTC.
                lastModified = new DateTimeOffset(millisecond, TimeSpan.Zero);
                return true;
            }
        }

        /// <summary>
        ///     Read all jobs and lines from the database
        /// </summary>
        /// <returns>Emumerable of <see cref="DbMeasurement">DbMeasurement objects</see></returns>
        /// <exception cref="DataException">Database contains no jobs</exception>
        public IEnumerable<DbMeasurement> ReadJobs()
        {
            // Only jobs with h=0 are read. The inner joins drop every line that lacks a matching
            // orientation or calibration row, and a job with no such line is never returned. The
            // ordering by job then line is what the grouping loop below depends on.
            const string query = @"
SELECT j.i as 'JobID', j.n as 'JobName', j.guid as 'JobGuid'
     , l.i AS 'LineID', l.d AS 'UtcTicks', l.c as 'Chainage', o.c as 'ChainageDirection'
     , c.g AS 'odoTPM', c.f AS 'odoScale', c.e AS 'gaugeOffset', c.s AS 'gaugeScale'
FROM gij     AS j                -- jobs
JOIN giml    AS l ON j.i=l.j     -- lines
JOIN trori   AS o ON l.tro=o.id  -- trolley orientation
JOIN trcalib AS c ON l.trc=c.id  -- trolley calib
WHERE j.h=0
ORDER BY j.i, l.i";
            // Iterator method: the query and every ReadPoints call run lazily as the caller
            // enumerates, and the reader stays open between yields.
            using (var cmd = new SQLiteCommand(query, _connection))
            {
                Log("Read IMU jobs and lines", cmd);
                using (var r = cmd.ExecuteReader())
                {
                    // Raised on the first MoveNext when the filtered join is empty, including when
                    // jobs exist but none has a joinable line.
                    if (!r.HasRows) throw new DataException("no measurement jobs found in DB (gij empty)");

                    // int.MinValue together with the null list marks the state before the first
                    // row, so the first row always opens a new group.
                    var prevJobId = int.MinValue;
                    var prevJobName = default(string);
                    var prevJobGuid = Guid.Empty;
                    var measurementsLines = default(List<DbMeasurementLine>);
                    while (r.Read())
                    {
                        var jobId = r.GetInt32(0);
                        var jobName = r.GetString(1);
                        // An unparsable or non-GUID string becomes Guid.Empty instead of throwing;
                        // a NULL column still throws from GetString.
                        var jobGuid = Guid.TryParse(r.GetString(2), out var g) ? g : Guid.Empty;
                        var lineId   = r.GetInt32(3);
                        var utcTicks = r.GetInt64(4);
                        var chainage = r.GetDouble(5);
                        // Raw values 1 and 2 map to Forward and Backward; anything else maps to
                        // Ignore.
                        var chainageDirection = ToDirection(r.GetInt32(6));
                        var odoTpm = r.GetDouble(7);
                        var odoScale = r.GetDouble(8);
                        var gaugeOffset = r.GetDouble(9);
                        var gaugeScale = r.GetDouble(10);

                        // A change of job id closes the previous group. This relies on ORDER BY
                        // j.i, because rows of one job split by another job would otherwise
                        // produce two DbMeasurement objects for the same id.
                        if (measurementsLines == null || jobId != prevJobId)
                        {
                            // finish
                            if (measurementsLines != null && measurementsLines.Count > 0)
                                yield return new DbMeasurement(prevJobId, prevJobName, prevJobGuid,
                                    measurementsLines.ToArray());

                            // reset
                            prevJobId = jobId;
                            // Name and GUID are taken from the first row of each job; later rows
                            // of the same job do not overwrite them.
                            prevJobName = jobName;
                            prevJobGuid = jobGuid;
                            // A fresh list per job, so lines already yielded in an earlier
                            // DbMeasurement are never shared with the next one.
                            measurementsLines = new List<DbMeasurementLine>();
                        }

                        // Errors while building one line are logged and only that line is dropped;
                        // the job is still yielded if at least one other line succeeded.
                        try
                        {
                            // Convert Utc-Datetime to Local datetime
                            var dateTime         = new DateTimeOffset(utcTicks, TimeSpan.Zero).ToLocalTime();
                            // The sensors take the calibration columns of this line's trolley
                            // calibration row, so each line can carry different odometer and gauge
                            // calibration.
                            var odometerSensor   = new OdometerSensor(odoTpm, odoScale);
                            var gaugeSensor      = new GaugeSensor(gaugeOffset, gaugeScale);
                            // ToArray forces the lazy ReadPoints inside this try block, so
                            // database or cast errors for the points are caught here rather than
                            // surfacing later in the caller.
                            var points           = ReadPoints(lineId, prevJobName).ToArray();
                            var line = new DbMeasurementLine(prevJobName, lineId, dateTime, chainage, chainageDirection,
                                points, odometerSensor, gaugeSensor);
                            // Reached only when every step above succeeded, so a failing line
                            // never leaves a partial entry in the list.
                            measurementsLines.Add(line);
                        }
                        catch (Exception e)
                        {
                            // Logged with the database file name and job name, and the line id is
                            // lost; enumeration then continues with the next row.
                            Logger.Error(_connection.FileName + " Invalid measurement line " + prevJobName + " (" + e.Message + ")", e);
                        }
                    }

                    // Flushes the last job, which no following row closes. A job whose lines all
                    // failed has an empty list and is skipped entirely.
                    if (measurementsLines != null && measurementsLines.Count > 0)
                        yield return new DbMeasurement(prevJobId, prevJobName, prevJobGuid, measurementsLines.ToArray());
                }
            }
        }

        /// <summary>
        /// Maps the stored orientation code to Direction; for example 2 gives Backward and 0 or 3
        /// gives Ignore.
        /// </summary>
        private static Direction ToDirection(int chainageDirection)
        {
            switch (chainageDirection)
            {
                // Every code other than 1 and 2 falls to the default branch and is never rejected.
                case 1: return Direction.Forward;
                case 2: return Direction.Backward;
                default:
                    return Direction.Ignore;
            }
        }

        /// <summary>
        /// Lazily yields the points of one line in ascending d order, joined to their trolley
        /// orientation; a point without a matching trori row is silently left out.
        /// </summary>
        private IEnumerable<DbMeasurementPoint> ReadPoints(int lineId, string jobName)
        {
            const string query = @"
SELECT p.i as 'Id', p.ip as 'PointType', p.n as 'PtNo', p.o as 'OdoTicks', p.d as 'TimestampMs', p.al as 'InclGon', p.c as 'Code'
     , o.hrs as 'HRef', o.ors as 'PRef'
from gimp  as p               -- gims points
join trori as o on p.tro=o.id -- trolley orientation
WHERE l=@lineId
ORDER BY d ASC";

            // The line id is bound as an Int32 parameter rather than concatenated into the SQL
            // text.
            var imsPointIdParam = CreateParameter("@lineId", lineId);
            using (var cmd = new SQLiteCommand(query, _connection) {Parameters = {imsPointIdParam}})
            {
                // The job name is used only in the log message; the query filters on the line id
                // alone.
                Log($"Read IMU measurement points for job '{jobName}' line {lineId}", cmd);
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var pointId       = r.GetInt32(0);
                        // The stored integer passes through byte before the enum cast, so only its
                        // low eight bits select the point type.
                        var pointType     = (MeasurementPointType) (byte)r.GetInt32(1);
                        var pointNo       = r.GetString(2);
                        var odoTick       = r.GetInt32(3);
                        // Read as a 32-bit integer, so the d column must fit in Int32 or GetInt32
                        // throws.
                        var timestamp     = r.GetInt32(4);
                        // The inclination is stored in gon; for example 1 gon becomes about 0.0157
                        // rad before it is stored in IMUPointInfo.
                        var inclination   = Angle.FromGon(r.GetDouble(5)).Rad;
                        var code          = r.GetString(6);
                        var info = new IMUPointInfo(pointNo, pointType, timestamp, code, odoTick, inclination);

                        // Columns 7 and 8 are still selected when this flag is false, so the join
                        // to trori always applies; only the assignment is skipped.
                        if (LoadHeightAndPositionReferences)
                        {
                            // The raw integers are cast straight to Side without a range check, so
                            // an unknown value becomes an undefined Side.
                            info.HeightReference = (Side)r.GetInt32(7);
                            info.PositionReference = (Side)r.GetInt32(8);
                        }

                        // pointId is the database row id, which the per-point readers later use to
                        // find the measurement belonging to this point.
                        yield return new DbMeasurementPoint(info, pointId);
                    }
            }
        }

        /// <summary>
        /// Returns the raw blob of the line's giml.r row as a byte array, rejecting missing, short
        /// or duplicate blobs.
        /// </summary>
        public byte[] ReadIMUBinaryRawData(DbMeasurementLine line)
        {
            // The null check runs at once because the method is not an iterator, unlike ReadJobs.
            if (line == null) throw new ArgumentNullException(nameof(line));

            var lineId    = line.Id;
            var lineParam = CreateParameter("@lineId", lineId);

            // raw is joined through giml.r, so the blob is found by the line's reference to it
            // rather than by the line id.
            using (var cmd = new SQLiteCommand("SELECT raw.d FROM raw JOIN giml ON raw.i=giml.r WHERE giml.i=@lineId", _connection) {Parameters = {lineParam}})
            {
                Log($"Read IMU raw data for line {lineId}", cmd);
                // KeyInfo makes the reader include the row's key, which GetBlob needs in order to
                // open the blob incrementally.
                using (var r = cmd.ExecuteReader(CommandBehavior.KeyInfo))
                {
                    // HasRows is checked first; both an empty result and a failed Read lead to the
                    // same DataException.
                    if (!r.HasRows || !r.Read())
                        throw new DataException("no raw data for lineId " + lineId);

                    // The second argument opens the blob read-only, and the using block releases
                    // the blob handle before the reader closes.
                    using (var blob = r.GetBlob(0, true))
                    {
                        var byteCount = blob.GetCount();
                        // Blobs shorter than 100 bytes are rejected before anything is copied, so
                        // a 0-byte or 99-byte entry throws while 100 bytes pass.
                        if (byteCount < 100)
                            throw new DataException("binary blob size is " + byteCount + " (not enough data)");

                        var bytes = new byte[byteCount];
                        // Copies the whole blob into the buffer starting at blob offset 0, in one
                        // call.
                        blob.Read(bytes, byteCount, 0);

                        // A second matching row is detected only after the first blob has been
                        // copied; the copied bytes are then discarded by the throw.
                        var multipleLinesReturned = r.Read();
                        if (multipleLinesReturned)
                            throw new DataException("multiple raw data entries for lineId " + lineId);
                        return bytes;
                    }
                }
            }
        }

        /// <summary>
        /// Combines ReadIMUBinaryRawData with the line's own odometer and gauge sensors, so the
        /// reader uses the calibration loaded by ReadJobs.
        /// </summary>
        public IMUBinaryReader2 ReadImuRawDataBlob(DbMeasurementLine line)
        {
            // Unlike ReadIMUBinaryRawData, this exception carries no parameter name.
            if (line == null) throw new ArgumentNullException();
            var bytes = ReadIMUBinaryRawData(line);
            // Any DataException from the raw read propagates; no reader is built for a line
            // without valid raw data.
            return new IMUBinaryReader2(bytes, line.OdometerSensor, line.GaugeSensor);
        }

        /// <summary>
        ///     Read reference gauge from settings
        /// </summary>
        /// <returns></returns>
        public double ReadReferenceGauge() => ReadParameterFromSettings("gauge");

        /// <summary>
        /// Read cant from settings.
        /// </summary>
        /// <returns></returns>
        public double ReadBaseCant() => ReadParameterFromSettings("cant");

        /// <summary>
        ///     Profiler measurement data for a single point
        /// </summary>
        /// <param name="refGauge">Reference gauge</param>
        /// <param name="point">Measurement point container</param>
        /// <param name="offset">Offset output, if successful</param>
        /// <exception cref="DataException">Database technically malformed</exception>
        /// <returns></returns>
        public bool TryReadProfilerMeasurement(double refGauge, DbMeasurementPoint point, out CoordinateOffset3D offset)
        {
            // Only the contained ImuPoint is checked; the DbMeasurementPoint itself is
            // dereferenced here.
            if (point.ImuPoint == null) throw new ArgumentNullException(nameof(point));
            var pointId = point.PointId;

            // Filters on both the measurement type and the point id, so a point whose row has
            // another type returns no data. The SQL sums dh and ah into a single profiler height.
            const string query = @"
SELECT pm.d as 'ProfDistance', pm.a as 'ProfAngle', pm.i as 'Inclination[rad]'
     , tr.cho as 'Trolley DQ', tr.cvo as 'Trolley DH'
     , pr.dl as 'Profiler DQ', pr.dh+pr.ah as 'Profiler DH', pr.dc as 'Profiler DC'
     , tgt.height as 'Target Height', tgt.pconst as 'Target PC'
FROM gimp     AS g                        -- GEDO IMU Measurement Points
JOIN trolley  AS tr    ON  g.tr = tr.id   -- Trolley (for mechanical parameters)
JOIN profmeas AS pm    ON  g.m  = pm.id   -- Profiler Measurement
JOIN pt       AS pr    ON pm.pr = pr.id   -- Profiler (for mechanical parameters)
JOIN target   as tgt   ON pm.ta = tgt.id  -- Profiler Target (height, prism constant)
WHERE g.mt = @measurementType AND g.i = @pointId  -- join only where measurement type = profiler";
            // The enum is cast to int so that it matches the integer stored in g.mt.
            var measTypeParam = CreateParameter("@measurementType", (int) MeasurementPointType.Profiler);
            var pointIdParam = CreateParameter("@pointId", pointId);

            using (var cmd = new SQLiteCommand(query, _connection))
            {
                cmd.Parameters.Add(measTypeParam);
                cmd.Parameters.Add(pointIdParam);

                // The point id goes into the log message; the command is passed only for its null
                // check.
                Log($"Read profiler data for point {pointId}", cmd);
                using (var r = cmd.ExecuteReader())
                {
                    // No row can mean a point of another type or a missing join partner; both are
                    // treated as a normal false result.
                    if (!r.Read())
                    {
                        Logger.DebugFormat("DB has no profiler data for point {0}", point);
                        offset = new CoordinateOffset3D();
                        return false; // Allowed for reference points!
                    }

                    var dist         = r.GetDouble(0);
                    // The profiler angle stays an Angle in gon units, while the inclination below
                    // is reduced to a radian double, because Profiler.ComputeOffset takes them in
                    // those forms.
                    var profAngle    = Angle.FromGon(r.GetDouble(1));
                    var inclination  = Angle.FromGon(r.GetDouble(2)).Rad; // Read gon -> convert to Rad
                    var trolleyDq    = r.GetDouble(3);
                    var trolleyDh    = r.GetDouble(4);
                    var profilerDq   = r.GetDouble(5);
                    var profilerDh   = r.GetDouble(6);
                    var profilerDc   = r.GetDouble(7);
                    var targetHeight = r.GetDouble(8);
                    var pconst       = r.GetDouble(9);

                    try
                    {
                        // All mechanical values and the reference gauge are passed in one call;
                        // the database values are not adjusted here.
                        offset = Profiler.ComputeOffset(refGauge, trolleyDq, trolleyDh, profilerDq, profilerDh,
                            profilerDc, targetHeight, pconst, inclination, dist, profAngle);
                    }
                    catch (Exception e)
                    {
                        // A computation failure returns false with an empty offset; the check for
                        // duplicate rows below is then never reached.
                        Logger.Error("Failed to compute profiler measurement", e);
                        offset = new CoordinateOffset3D();
                        return false;
                    }

                    // Duplicates are checked only after a successful computation; in that case the
                    // exception replaces the true result.
                    if (r.Read()) throw new DataException("Multiple results for single ID");

                    return true;
                }
            }
        }

        /// <summary>
        /// Returns the measured GNSS position of one point and the offset from the trolley to the
        /// antenna, built from the adapter position chosen for that point.
        /// </summary>
        public bool TryReadGnssMeasurement(DbMeasurementPoint point, out CoordinateOffset3D offset, out GpsPoint gnssPoint)
        {
            // Like the profiler reader, only ImuPoint is checked for null, not point itself.
            if (point.ImuPoint == null) throw new ArgumentNullException(nameof(point));
            var pointId = point.PointId;
            // Read before the query, so a missing 'gauge' setting throws even for points that have
            // no GNSS data.
            var refGauge = ReadReferenceGauge();

            // The CASE expressions choose the trolley columns by adapter position g.tap (1 to 4);
            // any other value yields the 1e+8 fallback, which is then rejected after reading. Only
            // position 4 has a nonzero cross offset.
            const string query = @"
SELECT gnss.ea as 'Easting', gnss.no as 'Northing', gnss.el as 'Elevation', ant.o as 'AntennaDH1', ant.h as 'AntennaDH2' , g.tap as 'TrolleyAdapter' 
     , CASE WHEN g.tap = 1 THEN tr.fsho
            WHEN g.tap = 2 THEN tr.msho
            WHEN g.tap = 3 THEN tr.cho
            WHEN g.tap = 4 THEN tr.drlo
            ELSE 1e+8      END as 'TrolleyDQ'
     , CASE WHEN g.tap = 1 THEN tr.fsvo
            WHEN g.tap = 2 THEN tr.msvo
            WHEN g.tap = 3 THEN tr.cvo
            WHEN g.tap = 4 THEN tr.drho
            ELSE 1e+8      END as 'TrolleyDH'
     , CASE WHEN g.tap = 4 THEN tr.drso
            ELSE 0.0       END as 'TrolleyDC' 
    , gnss.hp as 'PrecisionHz', gnss.vp as 'PrecisionV', gnss.ep as 'Epoch', gnss.dt as 'Time'
FROM gimp     AS g                        -- GEDO IMU Measurement Points
JOIN trolley  AS tr    ON g.tr = tr.id    -- Trolley (for mechanical parameters)
JOIN gnss     AS gnss  ON g.m  = gnss.i   -- GNSS Measurement
JOIN antenna  as ant   ON gnss.aid = ant.i-- GNSS Antenna
WHERE g.mt = @measurementType AND g.i = @pointId  -- join only where measurement type = GNSS";
            // The GNSS rows are filtered with the R400 point type value.
            var measTypeParam = CreateParameter("@measurementType", (int) MeasurementPointType.R400);
            var pointIdParam = CreateParameter("@pointId", pointId);

            using (var cmd = new SQLiteCommand(query, _connection))
            {
                cmd.Parameters.Add(measTypeParam);
                cmd.Parameters.Add(pointIdParam);

                Log($"Read GNSS data for point {pointId}", cmd);
                using (var r = cmd.ExecuteReader())
                {
                    if (!r.Read())
                    {
                        Logger.DebugFormat("DB has no GNSS data for point {0}", point);
                        offset = new CoordinateOffset3D();
                        gnssPoint = default;
                        return false; // Allowed for reference points!
                    }

                    var easting = r.GetDouble(0);
                    var northing = r.GetDouble(1);
                    var elevation = r.GetDouble(2);
                    var adapterDh1 = r.GetDouble(3);
                    var adapterDh2 = r.GetDouble(4);
                    var adapterTypeInt = r.GetInt32(5);
                    // The cast accepts any integer; out-of-range values are rejected only after
                    // all columns have been read.
                    var adapterType = (TrolleyAdapterPosition)adapterTypeInt;
                    var trolleyDq = r.GetDouble(6);
                    // For Center and MovingSide the cross offset is shifted by the reference gauge
                    // minus 1.0. For example, with a gauge of 1.435 and a stored 0.200, trolleyDq
                    // becomes 0.200 + 0.435 = 0.635.
                    if (adapterType == TrolleyAdapterPosition.Center || adapterType == TrolleyAdapterPosition.MovingSide)
                        trolleyDq += (refGauge - 1.0);
                    var trolleyDh = r.GetDouble(7);
                    var trolleyDc = r.GetDouble(8);

                    // Read other information from the measurement point
                    var hz = r.GetDouble(9);
                    var v = r.GetDouble(10);
                    var epoch = r.GetInt32(11);
                    // The 64-bit column is decoded with DateTime.FromBinary, so its Kind comes
                    // from the stored bits and is not forced to UTC.
                    var time = DateTime.FromBinary(r.GetInt64(12));

                    // Catches tap values outside 1 to 4, which reach here with the 1e+8 fallback
                    // from the CASE expressions.
                    if (adapterTypeInt < 1 || adapterTypeInt > 4)
                    {
                        throw new DataException($"TrolleyAdapter g.tap = {adapterTypeInt} is out of range [1,4]");
                    }

                    // The cross offset, the DC value and the height are passed in that order; the
                    // height adds both antenna columns, for example 0.30 + 0.05 + 0.10 = 0.45.
                    offset = new CoordinateOffset3D(trolleyDq, trolleyDc, trolleyDh+adapterDh1+adapterDh2);
                    // The precisions, epoch and time are taken from the same gnss row as the
                    // coordinates.
                    gnssPoint = new GpsPoint(new Point3D(easting, northing, elevation), hz, v, epoch, time);

                    return true;
                }
            }
        }

        /// <summary>
        /// Returns a result if the DB has GNSS information and the point ID is in the DB
        /// </summary>
        /// <param name="point"></param>
        /// <param name="satalliteCount"></param>
        /// <param name="pdop"></param>
        /// <returns></returns>
        public bool TryReadGnssPointInfo(DbMeasurementPoint point, out int satalliteCount, out double pdop)
        {
            // Load satelite count and PDOP of the point's GNSS measurement
            const string gnssStartSolutionQuery = @"SELECT g.sc, g.pd FROM gimp as gp JOIN gnss AS g ON gp.m=g.i Where gp.i=@pointId";

            // This reader sets no measurement-type filter, so any gimp row joined to a gnss row
            // answers.
            using (var cmd = new SQLiteCommand(gnssStartSolutionQuery, _connection))
            {
                // The point id is bound as Int32; PointId must fit that range.
                var pointParam = CreateParameter("@pointId", point.PointId);
                cmd.Parameters.Add(pointParam);
                // The outputs are preset so that the false path returns 0 and 0.0.
                satalliteCount = 0;
                pdop = 0.0;
                using (var r = cmd.ExecuteReader())
                {
                    // Read is called before HasRows is tested; on an empty result the method
                    // returns before any column is accessed.
                    r.Read();
                    if (!r.HasRows) return false;
                    // Only the first matching row is used; further rows are ignored.
                    satalliteCount = r.GetInt32(0);
                    pdop = r.GetDouble(1);

                    return true;
                }
            }
        }

        /// <summary>
        /// Collects every intermediate GNSS point linked to a line through gignss, together with
        /// the single antenna and trolley offset they share.
        /// </summary>
        public bool TryReadGnssMeasurements(DbMeasurementLine line, out List<GpsPoint> gnssPoints,
            out GNSSAntenna antenna, out CoordinateOffset3D trolleyOffset)
        {
            // Databases without the gignss table return false here, before the null check on line,
            // so a null line does not throw in that case.
            if (!CheckDatabaseGnssCompatibility())
            {
                gnssPoints = null;
                antenna = null;
                trolleyOffset = new CoordinateOffset3D();
                return false;
            }

            if (line == null) throw new ArgumentNullException();
            // Bound by line id; the trolley comes from the line's own giml.tr rather than from any
            // point.
            var lineIdParam = CreateParameter("@lineId", line.Id);

            // Column order matters: ReadGnssAntennaAndOffset reads indices 3 to 9, and precision,
            // epoch and time follow at 10 to 13. This differs from the single-point GNSS query,
            // where the trolley values start at index 6.
            const string query = @"
SELECT g.ea as 'Easting', g.no as 'Northing', g.el as 'Elevation'
     , a.o as 'AntennaOffset', a.h as 'AntennaHeight', a.tp as 'TrolleyAdapter', a.aty as 'antenna' 
     , CASE WHEN a.tp = 1 THEN t.fsho
            WHEN a.tp = 2 THEN t.msho
            WHEN a.tp = 3 THEN t.cho
            WHEN a.tp = 4 THEN t.drlo
            ELSE 1e+8      END as 'TrolleyDQ'
     , CASE WHEN a.tp = 1 THEN t.fsvo
            WHEN a.tp = 2 THEN t.msvo
            WHEN a.tp = 3 THEN t.cvo
            WHEN a.tp = 4 THEN t.drho
            ELSE 1e+8      END as 'TrolleyDH'
     , CASE WHEN a.tp = 4 THEN t.drso
            ELSE 0.0       END as 'TrolleyDC'
     , g.hp as 'PrecisionHz', g.vp as 'PrecisionV', g.ep as 'Epoch', g.dt as 'Time'
FROM gignss                               -- n:m connection table for intermediate GNSS points
JOIN gnss    as 'g' ON gignss.gnss = g.i  -- GNSS Measurement
JOIN antenna as 'a' ON g.aid = a.i        -- GNSS Antenna
JOIN giml    as 'l' ON gignss.line = l.i  -- IMS Measurement Line to find the trolley
JOIN trolley as 't' ON l.tr = t.id        -- Trolley (for mechanical parameters)
WHERE l.i = @lineId";

            using (var cmd = new SQLiteCommand(query, _connection))
            {
                cmd.Parameters.Add(lineIdParam);
                // The list is created before the query runs, so a line with no rows returns false
                // with an empty list rather than null.
                gnssPoints = new List<GpsPoint>();
                antenna = null;
                trolleyOffset = new CoordinateOffset3D();

                // The gauge is read once per call and reused for every row, and it is needed only
                // if the first row sets the antenna.
                var refGauge = ReadReferenceGauge();

                using (var r = cmd.ExecuteReader())
                {
                    // A line with no linked GNSS points returns false with a null antenna and a
                    // zero offset.
                    if (!r.HasRows) return false;

                    // Read all significant properties of the GEDOCE measurement
                    while (r.Read())
                    {
                        // Every row contributes a point; the antenna fields are used only for the
                        // consistency check below.
                        var easting = r.GetDouble(0);
                        var northing = r.GetDouble(1);
                        var elevation = r.GetDouble(2);

                        var hz = r.GetDouble(10);
                        var v = r.GetDouble(11);
                        var epoch = r.GetInt32(12);
                        var time = DateTime.FromBinary(r.GetInt64(13));

                        // Points keep the database row order, because the query has no ORDER BY.
                        gnssPoints.Add(new GpsPoint(new Point3D(easting, northing, elevation), hz, v, epoch, time));

                        // Store once
                        if (antenna == null)
                        {
                            // Only the first row defines the antenna and trolleyOffset; later rows
                            // are checked, not applied.
                            antenna = ReadGnssAntennaAndOffset(r, refGauge, out trolleyOffset);
                        }
                        else
                        {
                            // Check consistency when there are multiple results
                            if (r.GetString(6) != antenna.AntennaType
                                || Math.Abs(r.GetDouble(3) - antenna.PhaseCenterOffset) > 1e-6
                                || Math.Abs(r.GetDouble(4) - antenna.AntennaHeightOffset) > 1e-6
                            )
                                throw new InvalidDataException("Measurement contains data from two different antennas");
                        }

                    }

                    // Reached only if every row matched the first antenna within the tolerance;
                    // otherwise InvalidDataException ends the call.
                    return true;
                }
            }
        }

        /// <summary>
        /// Read the total station measurement that is recored at an 
        /// individual point
        /// </summary>
        /// <param name="point"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public bool TryReadTotalStationMeasurement(DbMeasurementPoint point,
            out CoordinateOffset3D offset)
        {
            // Unlike the profiler and GNSS readers, this method has no explicit null check before
            // using point.
            var pointId = point.PointId;
            // Read before querying, so a missing 'gauge' setting throws even when the point has no
            // total-station row.
            var refGauge = ReadReferenceGauge();

            // Combines one tachyprofmeas row with its trolley, target, total station and tribrach
            // rows; a missing partner in any of these inner joins yields no result.
            const string query = @"
SELECT g.al as 'Inclination', g.g as 'Gauge'
       , tr.cho as 'TrolleyDq', tr.cvo as 'TrolleyDh'
	   , tb.tty as 'TribrachType'
	   , ts.tah as 'TrunnionAxisHeight', ts.ah as 'TotalStationAdapterHeight'
	   , tm.hc as 'TotalStationHz', tm.v as 'TotalStationV', tm.sd as 'TotalStationSd'
	   , tp.pconst as 'TargetPrismConstant', tp.height as 'TargetHeight', tp.do as 'TargetDistanceOffset'
FROM gimp          AS g                   -- GEDO IMU Measurement Points
JOIN trolley       AS tr ON g.tr = tr.id  -- Trolley (for mechanical parameters)
JOIN tachyprofmeas AS tm ON tm.id=g.m     -- Trolley-based Total station Measurement like a profiler
JOIN target        AS tp ON tm.ta=tp.id   -- Target and Prism that is measured
JOIN tstat         AS ts ON tm.ts=ts.id   -- Total Station properties
JOIN tribrach      AS tb ON tb.id=tm.tri  -- Tribach below total station
WHERE g.mt = @measurementType AND g.i = @pointId  -- join only where measurement type = tachy";
            // Only points stored with the Tachy type are matched.
            var measTypeParam = CreateParameter("@measurementType", (int) MeasurementPointType.Tachy);
            var pointIdParam = CreateParameter("@pointId", pointId);

            using (var cmd = new SQLiteCommand(query, _connection))
            {
                cmd.Parameters.Add(measTypeParam);
                cmd.Parameters.Add(pointIdParam);

                Log($"Read total station measurement for point {pointId}", cmd);
                using (var r = cmd.ExecuteReader())
                {
                    // Happens at the boundaries of measurements
                    if (!r.Read())
                    {
                        // Returns false with an empty offset when no row joins.
                        Logger.DebugFormat("DB has no total station measurement for point {0}", point);
                        offset = new CoordinateOffset3D();
                        return false; // Allowed for reference points!
                    }

                    // Read all significant properties of the GEDOCE measurement
                    var inclination = Angle.FromGon(r.GetDouble(0));
                    // The measured gauge is stored on the trolley model below, while the reference
                    // gauge from settings is used for both its trolley and reference gauge values.
                    var gauge = r.GetDouble(1);
                    var trolleyDq = r.GetDouble(2);
                    var trolleyDh = r.GetDouble(3);

                    // Read the equipment properties for this individual measurement
                    var tribrachType = r.GetInt32(4);
                    var trunnionAxisHeight = r.GetDouble(5);

                    // Only a positive height creates an adapter; zero or a negative value mounts
                    // the next part directly.
                    var adapterHeight = r.GetDouble(6);

                    var hc = Angle.FromGon(r.GetDouble(7));
                    var v = Angle.FromGon(r.GetDouble(8));
                    var sd = r.GetDouble(9);

                    var pconst = r.GetDouble(10);
                    var height = r.GetDouble(11);
                    // The target distance offset becomes the Dq of the prism adapter, alongside
                    // the target height as Dh.
                    var doffset = r.GetDouble(12);

                    // Prepare trolley
                    var trolley = new GEDOCE20
                    {
                        Chainage = Direction.Forward,
                        TrolleyGauge = refGauge,
                        ReferenceGauge = refGauge,
                        FixedSideChainage = Side.Left,
                        InclinationValue = inclination,
                        GaugeValue = gauge
                    };
                    // The trolley's pickup point takes the center offsets read from the trolley
                    // row.
                    trolley.PickUpPointCenter.Dq = trolleyDq;
                    trolley.PickUpPointCenter.Dh = trolleyDh;

                    IAdapter adapter;
                    // Tachymeter was installed with adapter
                    if (adapterHeight > 0)
                        adapter = new Adapter { Dh = adapterHeight };
                    else
                        adapter = null;

                    // The tribrach code picks the model; any value outside 0 to 2 leaves it null,
                    // which changes how the mounting chain below is built.
                    ITribrach tribrach;
                    switch (tribrachType)
                    {
                        case 0: tribrach = new GEDOTribrach20(); break; // GEDO tribach 20
                        case 1: tribrach = new GeoAD12Tribrach(); break; // Leica
                        case 2: tribrach = new FixedTribrach(); break; // General
                        default: tribrach = null; break;
                    }

                    // The station starts from the trunnion axis height as its z coordinate before
                    // it is attached to a pickup point.
                    var station = new CalculationTotalstation(new Point3D(0, 0, trunnionAxisHeight));

                    // Mount tribrach if it's not fixed
                    if (tribrach != null)
                    {
                        // The station always sits on the tribrach's extension; what the tribrach
                        // sits on depends on the adapter.
                        station.PickUpPoint = tribrach.PupExtension;

                        // Mount (adapter and) tribrach on trolley
                        if (adapter != null)
                        {
                            // With both parts the chain runs station, tribrach, adapter, trolley
                            // center.
                            tribrach.PickUpPoint = adapter.Connectors.First();
                            adapter.PickUpPoint = trolley.PickUpPointCenter;
                        }
                        else
                        {
                            tribrach.PickUpPoint = trolley.PickUpPointCenter;
                        }
                    }
                    else if (adapter != null) // Mount adapter on trolley if no tribrach presented
                    {
                        // Without a tribrach but with an adapter, the station sits on the
                        // adapter's first connector.
                        station.PickUpPoint = adapter.Connectors.First();
                        adapter.PickUpPoint = trolley.PickUpPointCenter;
                    }
                    else
                    // Mount station directly on trollery if no tribrach and no adapter is attached
                    {
                        // Without tribrach or adapter, the station sits directly on the trolley's
                        // center pickup point.
                        station.PickUpPoint = trolley.PickUpPointCenter;
                    }

                    // The prism constant from the target row is given to the prism before its
                    // mounting is set.
                    var prism = new Prism
                    {
                        PrismConstant = pconst,
                    };
                    // Prism should have coordinates of plumb right above pickup point
                    // with the prism height difference.
                    var prismAdapter = new Adapter()
                    {
                        Dh = height,
                        Dq = doffset
                    };
                    // The prism hangs on the prism adapter's extension, so the height and distance
                    // offsets enter the calculation through that adapter.
                    prism.PickUpPoint = prismAdapter.PupExtension;

                    // Create the measurement with all information
                    var measurement = new Core.Devices.Totalstations.Measurement(sd, hc, v);
                    var origin = station.CalculateToOrigin(measurement, prism);

                    // The X, Y and Z of the computed origin are copied into the offset's three
                    // components, in the same order.
                    offset = new CoordinateOffset3D(origin.X, origin.Y, origin.Z);

                    return true;
                }
            }
        }

        /// <summary>
        /// Return true when the point has coordinates (e.g. measured by tachymeter)
        /// </summary>
        /// <param name="point"></param>
        /// <param name="coordinate"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public bool TryGetRelativeCoordinate(DbMeasurementPoint point, out Point3D coordinate, out CoordinateOffset3D offset, out double station)
        {
            // Looks up relptmeas by point number (a string), not by row id, so the match depends
            // on the point names.
            const string query = @"Select gch as GlobalStation, ea as Easting, no as Northing, el as Elevation, dl as DeltaChainage, de as DeltaElevation From relptmeas Where na=@pointNo";
            // Read from point.ImuPoint without a null check.
            var pointNoParam = new SQLiteParameter("@pointNo", DbType.String)
                {Value = point.ImuPoint.PointNo};
            using (var cmd = new SQLiteCommand(query, _connection))
            {
                cmd.Parameters.Add(pointNoParam);

                // The outputs are preset to Undefined, an empty offset and NaN, which the false
                // path returns.
                coordinate = Point3D.Undefined;
                offset = new CoordinateOffset3D();
                station = double.NaN;

                using (var r = cmd.ExecuteReader())
                {
                    if (!r.HasRows) return false;

                    // Only the first row is read when several relptmeas rows share a name.
                    r.Read();
                    station = r.GetDouble(0);
                    var easting = r.GetDouble(1);
                    var northing = r.GetDouble(2);
                    var elevation = r.GetDouble(3);
                    coordinate = new Point3D(easting, northing, elevation);

                    var deltaChainage = r.GetDouble(4);
                    var deltaElevation = r.GetDouble(5);
                    // The first component is half the reference gauge, for example 1.435 / 2 =
                    // 0.7175, while the other two come from the row's chainage and elevation
                    // deltas.
                    offset = new CoordinateOffset3D(ReadReferenceGauge() / 2, deltaChainage, deltaElevation);

                    return true;
                }
            }
        }

        /// <summary>
        /// Read the mounting orientation of the measurement unit
        /// </summary>
        /// <returns></returns>
        public ImuAlignmentData GetIMUSettings()
        {
            // Three parameters with the same name are created and swapped into one command, so
            // each query returns exactly one setting.
            var latParam = new SQLiteParameter("@identifier", DbType.String)
            { Value = "ImsLat" };
            var longParam = new SQLiteParameter("@identifier", DbType.String)
            { Value = "ImsLon" };
            var heightParam = new SQLiteParameter("@identifier", DbType.String)
            { Value = "ImsHeight" };

            const string query = @"
SELECT Sett.val as 'value' 
FROM settings as Sett 
WHERE Sett.subj=@identifier";

            // The command is reused three times; each reader is closed before the parameters are
            // cleared for the next lookup.
            using (var cmd = new SQLiteCommand(query, _connection))
            {
                cmd.Parameters.Add(latParam);
                Angle lat;
                using (var r = cmd.ExecuteReader())
                {
                    r.Read();
                    // Latitude is stored in degrees as text and parsed with invariant culture, so
                    // "47.5" works and a comma decimal separator does not parse.
                    lat = Angle.FromDeg(double.Parse(r.GetString(0), NumberStyles.Any, CultureInfo.InvariantCulture));
                }

                // Clearing before adding keeps exactly one @identifier parameter on the command.
                cmd.Parameters.Clear();
                cmd.Parameters.Add(longParam);
                Angle longit;
                using (var r = cmd.ExecuteReader())
                {
                    r.Read();
                    // Longitude is handled the same way as latitude, degrees converted to radians
                    // below.
                    longit = Angle.FromDeg(double.Parse(r.GetString(0), NumberStyles.Any, CultureInfo.InvariantCulture));
                }

                cmd.Parameters.Clear();
                cmd.Parameters.Add(heightParam);
                double height;
                using (var r = cmd.ExecuteReader())
                {
                    r.Read();
                    // The height is parsed as text and passed on without any unit conversion.
                    height = double.Parse(r.GetString(0), NumberStyles.Any, CultureInfo.InvariantCulture);
                }

                // Latitude and longitude are passed in radians, the height as stored.
                return new ImuAlignmentData(lat.Rad, longit.Rad, height);
            }
        }

        /// <summary>
        /// Reads the IMU, inertial-unit and trolley identifiers through the first point of the line
        /// only; the other points are not checked.
        /// </summary>
        public bool TryGetSerialNumbers(DbMeasurementLine line, out SerialNumberSet metadata)
        {
            const string metaDataQuery = @"SELECT im.s AS 'serialNumber' , im.ims AS 'litefNumber', tr.name AS 'trolleyName' FROM gimp as g JOIN imu as im ON im.id=g.im JOIN trolley as tr ON tr.id=g.tro WHERE g.i=@pointId;";

            // A null line returns false instead of throwing, unlike GetImuSerialNumber.
            if (line == null)
            {
                metadata = default(SerialNumberSet);
                return false;
            }
            // Only the first point is used, so the line must contain at least one point.
            var firstPoint = line.Points[0];
            var pointIdParam = CreateParameter("@pointId", firstPoint.PointId);

            using (var cmd = new SQLiteCommand(metaDataQuery, _connection))
            {
                cmd.Parameters.Add(pointIdParam);
                using (var r = cmd.ExecuteReader())
                {
                    if (!r.HasRows)
                    {
                        metadata = default(SerialNumberSet);
                        return false;
                    }

                    r.Read();
                    var serialNumber = r.GetString(0);
                    var litefNumber = r.GetString(1);
                    var trolleyName = r.GetString(2);

                    // The second column is passed first, then the first column, then the trolley
                    // name.
                    metadata = new SerialNumberSet(litefNumber, serialNumber, trolleyName);
                    return true;
                }
            }
        }

        /// <summary>
        /// Checks every point of the line and requires all points that resolve to an IMU to report
        /// the same serial number.
        /// </summary>
        public string GetImuSerialNumber(DbMeasurementLine line)
        {
            const string serialNumberQuery = @"
SELECT im.s AS 'serialNumber' 
FROM gimp as g 
JOIN imu as im ON im.id=g.im
WHERE g.i=@pointId";

            if (line == null) throw new ArgumentNullException();

            string serialNumber = null;
            // One command per point is created and disposed inside the loop.
            foreach (var simulationPoint in line.Points)
            {
                var pointIdParam = CreateParameter("@pointId", simulationPoint.PointId);

                using (var cmd = new SQLiteCommand(serialNumberQuery, _connection))
                {
                    cmd.Parameters.Add(pointIdParam);
                    using (var r = cmd.ExecuteReader())
                    {
                        // Points without an imu row are skipped without error.
                        if (!r.HasRows) continue;
                        r.Read();
                        var currentSn = r.GetString(0);
                        // The first non-empty value becomes the reference for the remaining
                        // points.
                        if (string.IsNullOrEmpty(serialNumber))
                        {
                            serialNumber = currentSn;
                        }
                        else
                        {
                            // Any mismatch aborts with InvalidDataException, even after many
                            // matching points.
                            if (serialNumber != currentSn) throw new InvalidDataException("Different IMU units used for one measurement line");
                        }
                    }
                }
            }

            // Null when no point of the line resolved to an imu row.
            return serialNumber;
        }

        /// <summary>
        ///     Read the track geometry for the given job (if any)
        /// </summary>
        /// <param name="jobId">Job ID</param>
        /// <param name="trackName">Track name</param>
        /// <param name="track">Track geometry</param>
        /// <returns>True, if a track was found</returns>
        public bool TryReadDesignTrack(int jobId, out string trackName, out BSplineTrack track)
        {
            // The outputs are preset so that every false return leaves both of them null.
            trackName = null;
            track = null;

            // Follows the job's track reference to its spline row, whose rw blob holds the
            // geometry.
            const string query = @"
SELECT t.name as 'Name', s.rw
FROM gij    as j
JOIN track  as t ON j.a = t.id
JOIN spline as s ON t.splId = s.id
WHERE j.i = @jobId";

            // The job id is bound as Int32; an id that matches no track row simply yields no rows.
            var jobIdParam = CreateParameter("@jobId", jobId);
            using (var cmd = new SQLiteCommand(query, _connection) {Parameters = {jobIdParam}})
            {
                Log($"Read design track for JobId='{jobId}'", cmd);
                // KeyInfo is required here for the same reason as in ReadIMUBinaryRawData: GetBlob
                // needs the row key.
                using (var reader = cmd.ExecuteReader(CommandBehavior.KeyInfo))
                {
                    // No job, no track or no spline row returns false with null outputs.
                    if (!reader.HasRows || !reader.Read())
                        return false;
                    // The track name is set before the blob is read, so it is already assigned if
                    // FromBytes throws.
                    trackName = reader.GetString(0);

                    // Opened read-only and released after the bytes are copied.
                    using (var blob = reader.GetBlob(1, true))
                    {
                        var byteCount = blob.GetCount();
                        var bytes = new byte[byteCount];
                        blob.Read(bytes, byteCount, 0);

                        // Decoding starts at offset 0; true is returned once the bytes have been
                        // passed to FromBytes, and the value it returns is not checked.
                        BSplineTrack.FromBytes(bytes, 0, out track);
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields every row of refpelem with name, code and easting/northing/elevation, in
        /// database order.
        /// </summary>
        public IEnumerable<ReferencePoint> EnumerateReferencePoints()
        {
            const string query = @"SELECT r.name, r.code, r.east, r.north, r.elev FROM refpelem as r";
            using (var cmd = new SQLiteCommand(query, _connection))
            {
                Log("Read all reference points", cmd);

                using (var r = cmd.ExecuteReader())
                {
                    // An empty table gives an empty sequence, unlike ReadJobs, which throws.
                    if (!r.HasRows) yield break;

                    while (r.Read())
                    {
                        var name = r.GetString(0);
                        var code = r.GetString(1);
                        var east = r.GetDouble(2);
                        var north = r.GetDouble(3);
                        var elev = r.GetDouble(4);

                        // The point is built from east, north and elevation in that order, with
                        // the code passed last.
                        yield return new ReferencePoint(name, new Point3D(east, north, elev), code);
                    }
                }
            }
        }

        /// <summary>
        /// Update the pause offset of a single pausing point
        /// </summary>
        /// <param name="pointId"></param>
        /// <param name="offset"></param>
        public void UpdatePauseOffset(int pointId, double offset)
        {
            // The value is bound as a Double for the update.
            var offsetParam = new SQLiteParameter("@offset", DbType.Double) {Value = offset};
            var pointIdParam = CreateParameter("@pointId", pointId);
            // The command is created without a connection and attached below before executing.
            using (var cmd = new SQLiteCommand("UPDATE gimp SET c=@offset Where i=@pointId"))
            {
                cmd.Parameters.Add(offsetParam);
                cmd.Parameters.Add(pointIdParam);
                cmd.Connection = _connection;
                // The number of affected rows is ignored, so an unknown point id changes nothing
                // and raises no error.
                cmd.ExecuteNonQuery();
            }
        }

        #region private helpers

        /// <summary>
        /// Closes the shared connection. Readers from lazy enumerations that are still running stop
        /// working after this.
        /// </summary>
        public void Dispose()
        {
            // Logs the full connection string, which contains the database path.
            Logger.InfoFormat("Closing {0}", _connection.ConnectionString);
            _connection.Dispose();
        }

        /// <summary>
        /// Looks up one settings.val by subject and parses it as an invariant-culture double, for
        /// example "1.435" becomes 1.435.
        /// </summary>
        private double ReadParameterFromSettings(string paramString)
        {
            const string query = @"SELECT s.val FROM settings as s WHERE s.subj=@param";

            var paramParam = new SQLiteParameter("@param", DbType.String) {Value = paramString};
            using (var cmd = new SQLiteCommand(query, _connection) {Parameters = {paramParam}})
            {
                Log($"Read '{paramString}' from settings dictionary", cmd);
                // ExecuteScalar returns null when no row matches, which is turned into a
                // DataException naming the missing key.
                var scalar = cmd.ExecuteScalar() ?? throw new DataException($@"Query returned no data ('{paramString}' entry is missing)");
                // Only text values are accepted; a value stored as a number comes back as long or
                // double and reaches the throw below.
                if (scalar is string s)
                    return double.Parse(s, NumberFormatInfo.InvariantInfo);
                throw new DataException($"Query returned type '{scalar.GetType()}', but type 'string' was expected");
            }
        }


        /// <summary>
        /// Reads the antenna and trolley offset from a row laid out like the intermediate GNSS
        /// query: antenna values at 3 and 4, adapter position at 5, type at 6, trolley DQ, DH and
        /// DC at 7 to 9.
        /// </summary>
        private static GNSSAntenna ReadGnssAntennaAndOffset(IDataRecord r, double referenceGauge, out CoordinateOffset3D trolleyOffset)
        {
            var antennaDh1 = r.GetDouble(3);
            var antennaDh2 = r.GetDouble(4);
            // Column 4 is passed as the second argument and column 3 as the third; the consistency
            // check in TryReadGnssMeasurements compares them in the same pairing.
            var antenna = new GNSSAntenna(r.GetString(6), antennaDh2, antennaDh1);
            var adapterTypeInt = r.GetInt32(5);
            var adapterType = (TrolleyAdapterPosition)adapterTypeInt;
            var trolleyDq = r.GetDouble(7);
            var trolleyDh = r.GetDouble(8);
            var trolleyDc = r.GetDouble(9);

            // Applies the same gauge shift as the single-point reader; with a gauge of 1.5 a
            // stored 0.2 becomes 0.7, and positions 1 and 4 are unchanged.
            if (adapterType == TrolleyAdapterPosition.Center || adapterType == TrolleyAdapterPosition.MovingSide)
                trolleyDq += (referenceGauge - 1.0);
            // Unlike TryReadGnssMeasurement, the antenna heights are not added into the height
            // component here; they stay on the returned antenna.
            trolleyOffset = new CoordinateOffset3D(trolleyDq, trolleyDc, trolleyDh);
            return antenna;
        }

        /// <summary>
        /// Every integer id in this class is bound as Int32 through this helper.
        /// </summary>
        private static SQLiteParameter CreateParameter(string name, int value) => new SQLiteParameter(name, DbType.Int32) { Value = value };
        /// <summary>
        /// Writes only the context text at debug level; the command is required to be non-null but
        /// is not logged.
        /// </summary>
        private static void Log(string context, SQLiteCommand cmd)
        {
            if (cmd == null) throw new ArgumentNullException();
            Logger.Debug(context);
        }

        /// <summary>
        /// Checks whether the database holds the table of intermediate GNSS points
        /// </summary>
        /// <returns></returns>
        private bool CheckDatabaseGnssCompatibility()
        {
            // Counts sqlite_master entries of type table named gignss; zero means the database
            // predates intermediate GNSS points.
            using (var cmd = new SQLiteCommand("Select COUNT() FROM sqlite_master WHERE type='table' AND Name='gignss'", _connection))
            {
                using (var r = cmd.ExecuteReader())
                {
                    r.Read();
                    var result = r.GetInt32(0);
                    // Any count of one or more counts as supported.
                    return result >= 1;
                }
            }
        }

        /// <summary>
        /// Static and shared by all instances; it is initialized before any constructor runs, so
        /// the constructor can already log.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(OfficeImuDbContext));
        #endregion
    }
}
