/*
 * Stand-in for the SDE engine binding's Database: a point database in one file. It keeps its
 * scans, clouds and inspection clouds, with their ids and points, in memory and writes them to
 * the file on Create and Save; Open reads them back and fails with an SdeException on a file that
 * is not such a database. Scans arrive through the native scan stream (SDE_API_x64 stand-in),
 * which calls back into ScanStreams. LAS files are exported and imported (LasFiles.cs); E57 and
 * RWCX are not rebuilt.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Brimeto.Sde.Ext;

namespace Brimeto.Sde
{
    public sealed class Database : IDisposable
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("SDEDB1\r\n");
        private static readonly ConcurrentDictionary<Guid, Database> OpenDatabases = new();
        private static bool _automaticSaving = true;

        private readonly object _lock = new();
        private readonly Dictionary<Guid, SdeEntry> _objects = new();
        private readonly Guid _id = Guid.NewGuid();

        static Database()
        {
            ScanStreams.Register();
            EngineClouds.Register();
        }

        private Database(string fileName)
        {
            FileName = Path.GetFullPath(fileName);
            OpenDatabases[_id] = this;
        }

        public SdeOpaquePtr Handle => SdeOpaquePtr.From(_id);

        internal string FileName { get; }

        /// <summary>When on, every change is written to the file at once.</summary>
        public static void AutomaticSaving(bool enabled) => _automaticSaving = enabled;

        public static Database Create(string fileName)
        {
            ArgumentException.ThrowIfNullOrEmpty(fileName);
            var db = new Database(fileName);
            db.Save();
            return db;
        }

        public static Database Open(string fileName)
        {
            ArgumentException.ThrowIfNullOrEmpty(fileName);
            if (!File.Exists(fileName))
            {
                throw new SdeException(SdeResult.FileError, "no database file " + fileName);
            }
            var db = new Database(fileName);
            try
            {
                db.Load();
            }
            catch (Exception ex) when (ex is EndOfStreamException or IOException or InvalidDataException or ArgumentException)
            {
                db.Dispose();
                throw new SdeException(SdeResult.FileError, "the database file " + fileName + " is corrupt: " + ex.Message);
            }
            return db;
        }

        internal static Database Find(SdeOpaquePtr handle) =>
            OpenDatabases.TryGetValue(handle.ToGuid(), out var db) ? db : null;

        public ScanId GetScan(Guid id) => Get(id, SdeType.SpatialIndexEmbedded) is { } e ? new ScanId(new DbObject(e)) : null;

        public CloudId GetCloudId(Guid id) => Get(id, SdeType.AnyPointCloud) is { } e ? new CloudId(e) : null;

        public InspectionId GetInspectionId(Guid id) => Get(id, SdeType.InspectionProject) is { } e ? new InspectionId(e) : null;

        public List<ScanId> GetScanIdList() => All(SdeType.SpatialIndexEmbedded).Select(e => new ScanId(new DbObject(e))).ToList();

        public List<CloudId> GetCloudIdList() => All(SdeType.AnyPointCloud).Select(e => new CloudId(e)).ToList();

        public List<InspectionId> GetInspectionCloudIdList() => All(SdeType.InspectionProject).Select(e => new InspectionId(e)).ToList();

        /// <summary>Stores a copy of the cloud's points.</summary>
        public CloudId AddCloudId(Cloud cloud)
        {
            ArgumentNullException.ThrowIfNull(cloud);
            return new CloudId(Add(new SdeEntry(SdeType.AnyPointCloud, cloud.Entry.Points) { Layer = cloud.Layer, ScanIds = cloud.Entry.ScanIds }));
        }

        /// <summary>Stores a copy of the inspection's points with their distances.</summary>
        public InspectionId AddInspectionCloudId(Inspection inspection)
        {
            ArgumentNullException.ThrowIfNull(inspection);
            return new InspectionId(Add(new SdeEntry(SdeType.InspectionProject, inspection.Entry.Points)));
        }

        /// <summary>Removes the object from its database.</summary>
        public static void RemoveId(DbObject dbObject)
        {
            if (dbObject?.Entry.Owner is not { } db) return;
            lock (db._lock)
            {
                db._objects.Remove(dbObject.Id);
            }
            dbObject.Entry.Owner = null;
            dbObject.Entry.Unregister();
            db.Changed();
        }

        public static void RemoveIdList(IEnumerable<DbObject> dbObjects)
        {
            foreach (DbObject dbObject in dbObjects ?? Enumerable.Empty<DbObject>())
            {
                RemoveId(dbObject);
            }
        }

        public void Save() => Save(null, IntPtr.Zero);

        public void Save(ProgressionDelegate callback, IntPtr userData)
        {
            SdeEntry[] entries;
            lock (_lock)
            {
                entries = _objects.Values.ToArray();
            }
            string tmp = FileName + ".tmp";
            using (var w = new BinaryWriter(File.Create(tmp)))
            {
                w.Write(Magic);
                w.Write(entries.Length);
                foreach (SdeEntry e in entries)
                {
                    w.Write((int)e.Type);
                    w.Write(e.Id.ToByteArray());
                    Write(w, e.PositionInMeter.X, e.PositionInMeter.Y, e.PositionInMeter.Z);
                    Write(w, e.Orientation.XDirection);
                    Write(w, e.Orientation.YDirection);
                    Write(w, e.Orientation.ZDirection);
                    Write(w, e.Scale.xFactor, e.Scale.yFactor, e.Scale.zFactor);
                    w.Write(e.Color.R);
                    w.Write(e.Color.G);
                    w.Write(e.Color.B);
                    w.Write(e.Points.LongLength);
                    foreach (SdePoint p in e.Points)
                    {
                        Write(w, p.X, p.Y, p.Z);
                        w.Write(p.Luminance);
                        w.Write(p.R);
                        w.Write(p.G);
                        w.Write(p.B);
                        w.Write(p.InspectionDistance);
                    }
                }
            }
            File.Move(tmp, FileName, true);
            callback?.Invoke(100.0, userData);
        }

        /// <summary>Writes the points of the objects, in project coordinates, into one LAS file.</summary>
        public void ExportLas(IEnumerable<DbObject> dbObjects, string fileName, LasExportParameters parameters,
                              ProgressionDelegate callback, IntPtr userData = default)
        {
            ArgumentNullException.ThrowIfNull(dbObjects);
            ArgumentException.ThrowIfNullOrEmpty(fileName);
            ArgumentNullException.ThrowIfNull(parameters);
            SdePoint[] points = dbObjects.Where(o => o != null).SelectMany(o => o.Entry.WorldPoints()).ToArray();
            LasFiles.Write(fileName, points, parameters.LasVersion != SdeLasVersion.Las12, parameters.ExportColor, callback, userData);
        }

        public void ExportE57(DbObject dbObject, string fileName, e57ExportParameters parameters,
                              ProgressionDelegate callback, IntPtr userData = default) =>
            throw NotAvailable("E57 export");

        /// <summary>Reads the points of a LAS file into a new scan; it makes no clouds, and a stopped import makes no scan.</summary>
        public ScanCloudListResult ImportLas(string fileName, ProgressionDelegate callback)
        {
            ArgumentException.ThrowIfNullOrEmpty(fileName);
            SdePoint[] points = LasFiles.Read(fileName, callback, IntPtr.Zero);
            if (points is { Length: 0 })
            {
                throw new SdeException(SdeResult.EmptyScan, fileName + " holds no points");
            }
            return new ScanCloudListResult
            {
                scanId = points == null ? null : AddScan(points),
                cloudLayer = new Dictionary<CloudId, byte>(),
            };
        }

        public IEnumerable<ScanId> ImportE57(string fileName, ProgressionDelegate callback) =>
            throw NotAvailable("E57 import");

        public ScanId ImportRwcx(string fileName) =>
            throw NotAvailable("RWCX import");

        /// <summary>What an import created: the scan and the clouds with their layers.</summary>
        public sealed class ScanCloudListResult
        {
            public ScanId scanId;
            public Dictionary<CloudId, byte> cloudLayer;
        }

        /// <summary>Closes the database; unsaved changes are dropped.</summary>
        public void Close() => Dispose();

        public void Dispose()
        {
            OpenDatabases.TryRemove(_id, out _);
            lock (_lock)
            {
                foreach (SdeEntry e in _objects.Values)
                {
                    e.Unregister();
                }
                _objects.Clear();
            }
        }

        internal ScanId AddScan(SdePoint[] points) =>
            new ScanId(new DbObject(Add(new SdeEntry(SdeType.SpatialIndexEmbedded, points))));

        internal static SdeException NotAvailable(string what) =>
            new SdeException(SdeResult.APIFunctionFailed, what + " is not available in the engine stand-in");

        private SdeEntry Add(SdeEntry entry)
        {
            entry.Owner = this;
            lock (_lock)
            {
                _objects[entry.Id] = entry;
            }
            Changed();
            return entry;
        }

        private void Changed()
        {
            if (_automaticSaving)
            {
                Save();
            }
        }

        private SdeEntry Get(Guid id, SdeType type)
        {
            lock (_lock)
            {
                return _objects.TryGetValue(id, out var e) && e.Type == type ? e : null;
            }
        }

        private SdeEntry[] All(SdeType type)
        {
            lock (_lock)
            {
                return _objects.Values.Where(e => e.Type == type).ToArray();
            }
        }

        private void Load()
        {
            using var r = new BinaryReader(File.OpenRead(FileName));
            if (!r.ReadBytes(Magic.Length).AsSpan().SequenceEqual(Magic))
            {
                throw new InvalidDataException("not an SDE database");
            }
            int count = r.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var type = (SdeType)r.ReadInt32();
                var id = new Guid(r.ReadBytes(16));
                var position = new Point3D(r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
                var orientation = new ScanId.CoordinateSystem(ReadVector(r), ReadVector(r), ReadVector(r));
                var scale = new SdeScaleFactors { xFactor = r.ReadDouble(), yFactor = r.ReadDouble(), zFactor = r.ReadDouble() };
                var color = Color.FromRgb(r.ReadByte(), r.ReadByte(), r.ReadByte());
                long n = r.ReadInt64();
                if (n < 0 || n > (r.BaseStream.Length - r.BaseStream.Position) / 36)
                {
                    throw new InvalidDataException("bad point count");
                }
                var points = new SdePoint[n];
                for (long k = 0; k < n; ++k)
                {
                    points[k] = new SdePoint
                    {
                        X = r.ReadDouble(), Y = r.ReadDouble(), Z = r.ReadDouble(),
                        Luminance = r.ReadByte(), R = r.ReadByte(), G = r.ReadByte(), B = r.ReadByte(),
                        InspectionDistance = r.ReadDouble(),
                    };
                }
                var entry = new SdeEntry(type, points, id)
                {
                    Owner = this, PositionInMeter = position, Orientation = orientation, Scale = scale, Color = color,
                };
                _objects[id] = entry;
            }
            if (r.BaseStream.Position != r.BaseStream.Length)
            {
                throw new InvalidDataException("trailing data");
            }
        }

        private static void Write(BinaryWriter w, double x, double y, double z)
        {
            w.Write(x);
            w.Write(y);
            w.Write(z);
        }

        private static void Write(BinaryWriter w, Vector3D v) => Write(w, v.X, v.Y, v.Z);

        private static Vector3D ReadVector(BinaryReader r) => new Vector3D(r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
    }

    public enum SdeUnit
    {
        Meter = 0,
    }

    public enum SdeLasVersion
    {
        Las12 = 12,
        Las14 = 14,
        era_14 = Las14,
        LasExportVersion14 = Las14,
    }

    public sealed class LasExportParameters
    {
        public LasExportParameters()
        {
        }

        public LasExportParameters(SdeUnit unit)
        {
            Unit = unit;
        }

        internal SdeUnit Unit { get; }
        public SdeLasVersion LasVersion { get; set; }
        public bool ExportColor { get; set; }
    }

    public sealed class e57ExportParameters
    {
        public bool ExportColor { get; set; }
        public bool ExportIntensity { get; set; }
    }
}
