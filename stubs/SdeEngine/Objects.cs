/*
 * Stand-in for the SDE engine binding's objects: SdeObject (a handle on an engine object),
 * DbObject and its database ids ScanId, CloudId, InspectionId, and the in-memory Cloud. Every
 * object's points are kept in memory; handles are the object's id as 16 bytes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Sde.Ext;

namespace Brimeto.Sde
{
    public enum SdeType
    {
        AnyPointCloud = 0,
        SpatialIndexEmbedded = 1,
        SpatialClusterEmbedded = 2,
        InspectionProject = 3,
        Cloud = 4,
        Inspection = InspectionProject,
        CLOUD_CODE = Cloud,
        INSPECTION_CODE = InspectionProject,
    }

    /// <summary>A point set that can be merged into a new Cloud.</summary>
    public interface IMergeablePointSet
    {
    }

    /// <summary>One stored point.</summary>
    internal struct SdePoint
    {
        public double X;
        public double Y;
        public double Z;
        public byte Luminance;
        public byte R;
        public byte G;
        public byte B;
        public double InspectionDistance;
    }

    /// <summary>The engine object behind one or more handles.</summary>
    internal sealed class SdeEntry
    {
        private static readonly ConcurrentDictionary<Guid, SdeEntry> Registry = new();

        public SdeEntry(SdeType type, SdePoint[] points, Guid id = default)
        {
            Id = id == Guid.Empty ? Guid.NewGuid() : id;
            Type = type;
            Points = points;
            Registry[Id] = this;
        }

        public Guid Id { get; }
        public SdeType Type { get; }
        public SdePoint[] Points { get; }
        public Database Owner { get; set; }

        // scan properties
        public Point3D PositionInMeter { get; set; }
        public ScanId.CoordinateSystem Orientation { get; set; } = ScanId.CoordinateSystem.Identity;
        public SdeScaleFactors Scale { get; set; } = new SdeScaleFactors { xFactor = 1, yFactor = 1, zFactor = 1 };
        public Color Color { get; set; }

        // cloud properties (kept in memory only)
        public int Layer { get; set; }
        public Guid[] ScanIds { get; set; } = Array.Empty<Guid>();

        /// <summary>The points in project coordinates: a scan's points are relative to its position, orientation and scale.</summary>
        public SdePoint[] WorldPoints()
        {
            if (Type != SdeType.SpatialIndexEmbedded)
            {
                return Points;
            }
            Point3D o = PositionInMeter;
            Vector3D ax = Orientation.XDirection, ay = Orientation.YDirection, az = Orientation.ZDirection;
            SdeScaleFactors s = Scale;
            var result = new SdePoint[Points.Length];
            for (int i = 0; i < Points.Length; ++i)
            {
                SdePoint p = Points[i];
                double x = p.X * s.xFactor, y = p.Y * s.yFactor, z = p.Z * s.zFactor;
                p.X = o.X + x * ax.X + y * ay.X + z * az.X;
                p.Y = o.Y + x * ax.Y + y * ay.Y + z * az.Y;
                p.Z = o.Z + x * ax.Z + y * ay.Z + z * az.Z;
                result[i] = p;
            }
            return result;
        }

        public static SdeEntry Find(SdeOpaquePtr handle)
        {
            return Registry.TryGetValue(handle.ToGuid(), out var entry)
                ? entry
                : throw new SdeException(SdeResult.InvalidHandle, "unknown handle " + handle);
        }

        public void Unregister() => Registry.TryRemove(Id, out _);
    }

    public class SdeObject : IDisposable
    {
        internal SdeObject(SdeOpaquePtr handle) : this(SdeEntry.Find(handle))
        {
        }

        internal SdeObject(SdeEntry entry)
        {
            Entry = entry;
        }

        internal SdeEntry Entry { get; }

        public SdeOpaquePtr Handle => SdeOpaquePtr.From(Entry.Id);

        public Guid Id => Entry.Id;

        public SdeType Type => Entry.Type;

        public long PointCount => Entry.Points.LongLength;

        public Rect3D BoundingBox
        {
            get
            {
                SdePoint[] points = Entry.Points;
                if (points.Length == 0)
                {
                    return default;
                }
                double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
                double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
                foreach (SdePoint p in points)
                {
                    minX = Math.Min(minX, p.X);
                    minY = Math.Min(minY, p.Y);
                    minZ = Math.Min(minZ, p.Z);
                    maxX = Math.Max(maxX, p.X);
                    maxY = Math.Max(maxY, p.Y);
                    maxZ = Math.Max(maxZ, p.Z);
                }
                return new Rect3D(minX, minY, minZ, maxX - minX, maxY - minY, maxZ - minZ);
            }
        }

        public override string ToString() => Type + " " + Id;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>An object stored in a database.</summary>
    public class DbObject : SdeObject
    {
        internal DbObject(SdeOpaquePtr handle) : base(handle)
        {
        }

        internal DbObject(SdeEntry entry) : base(entry)
        {
        }
    }

    public sealed class ScanId : DbObject, IMergeablePointSet
    {
        internal ScanId(DbObject dbObject) : base(dbObject.Entry)
        {
        }

        /// <summary>Scan origin; the scan's points are relative to it.</summary>
        public Point3D PositionInMeter
        {
            get => Entry.PositionInMeter;
            set => Entry.PositionInMeter = value;
        }

        public CoordinateSystem Orientation
        {
            get => Entry.Orientation;
            set => Entry.Orientation = value;
        }

        public SdeScaleFactors Scale
        {
            get => Entry.Scale;
            set => Entry.Scale = value;
        }

        public Color Color
        {
            get => Entry.Color;
            set => Entry.Color = value;
        }

        /// <summary>The file that holds the scan's points, relative to the database folder.</summary>
        public string FilePath => System.IO.Path.GetFileName(Entry.Owner?.FileName ?? string.Empty);

        public sealed class CoordinateSystem
        {
            internal static readonly CoordinateSystem Identity =
                new CoordinateSystem(new Vector3D(1, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1));

            public CoordinateSystem(Vector3D xDirection, Vector3D yDirection, Vector3D zDirection)
            {
                XDirection = xDirection;
                YDirection = yDirection;
                ZDirection = zDirection;
            }

            public Vector3D XDirection { get; }
            public Vector3D YDirection { get; }
            public Vector3D ZDirection { get; }
        }
    }

    public struct SdeScaleFactors
    {
        public double xFactor;
        public double yFactor;
        public double zFactor;
    }

    public sealed class CloudId : DbObject, IMergeablePointSet
    {
        internal CloudId(SdeEntry entry) : base(entry)
        {
        }

        /// <summary>Layer number of the stored cloud's points, taken from the cloud when it was stored.</summary>
        public int Layer => Entry.Layer;

        /// <summary>The scans of this database that the stored cloud was merged from.</summary>
        public List<ScanId> ScanList => Entry.ScanIds.Select(id => Entry.Owner?.GetScan(id)).Where(s => s != null).ToList();
    }

    public sealed class InspectionId : DbObject
    {
        internal InspectionId(SdeEntry entry) : base(entry)
        {
        }
    }

    /// <summary>An in-memory point cloud, made from database objects, other clouds or filters.</summary>
    public class Cloud : SdeObject, IMergeablePointSet
    {
        /// <summary>Points handed to a filter callback at once.</summary>
        internal const int ChunkSize = 4096;

        internal Cloud(SdeObject sdeObject) : this(sdeObject.Entry.WorldPoints())
        {
        }

        internal Cloud(SdePoint[] points) : base(new SdeEntry(SdeType.Cloud, points))
        {
        }

        public Cloud(DbObject dbObject) : this(dbObject.Entry.WorldPoints())
        {
        }

        /// <summary>Merges the point sets into one cloud.</summary>
        public Cloud(IEnumerable<IMergeablePointSet> pointSets, ProgressionDelegate callback = null, IntPtr userData = default)
            : this(Merge(pointSets))
        {
            Entry.ScanIds = pointSets.Where(s => s != null)
                .SelectMany(s => s is ScanId scan ? new[] { scan.Id } : ((SdeObject)s).Entry.ScanIds)
                .Distinct().ToArray();
        }

        public Cloud(Cloud source, Filter filter)
            : this(source, new[] { filter }, SdePointSource.None, out Cloud remaining)
        {
            remaining.Dispose();
        }

        /// <summary>The points of source that pass the filter; the others go to remaining.</summary>
        public Cloud(Cloud source, Filter filter, SdePointSource pointSource, out Cloud remaining,
                     ProgressionDelegate callback = null, IntPtr userData = default)
            : this(source, new[] { filter }, pointSource, out remaining, callback, userData)
        {
        }

        /// <summary>The points of source that pass all filters; the others go to remaining.</summary>
        public Cloud(Cloud source, Filter[] filters, SdePointSource pointSource, out Cloud remaining,
                     ProgressionDelegate callback = null, IntPtr userData = default)
            : this(Run(source, filters, callback, userData, out SdePoint[] outside))
        {
            remaining = new Cloud(outside);
        }

        /// <summary>A spatially sampled copy: one point per cube of the resolution's size.</summary>
        public Cloud(Cloud source, SpatialSamplingParameters parameters, ProgressionDelegate callback, IntPtr userData)
            : this(Sample(source, parameters, callback, userData))
        {
        }

        /// <summary>The points of source that are not in subtrahend.</summary>
        public Cloud(Cloud source, Cloud subtrahend, SdeCloudSubtractionOperator subtraction)
            : this(Subtract(source, subtrahend))
        {
        }

        /// <summary>Layer number of the cloud's points.</summary>
        public int Layer
        {
            get => Entry.Layer;
            set => Entry.Layer = value;
        }

        protected override void Dispose(bool disposing)
        {
            Entry.Unregister();
        }

        private static SdePoint[] Merge(IEnumerable<IMergeablePointSet> pointSets)
        {
            ArgumentNullException.ThrowIfNull(pointSets);
            return pointSets.Where(s => s != null).SelectMany(s => ((SdeObject)s).Entry.WorldPoints()).ToArray();
        }

        private static SdePoint[] Run(Cloud source, Filter[] filters, ProgressionDelegate callback, IntPtr userData,
                                      out SdePoint[] outside)
        {
            ArgumentNullException.ThrowIfNull(source);
            SdePoint[] points = source.Entry.Points;
            var inside = new List<SdePoint>();
            var rest = new List<SdePoint>();
            var pass = new bool[ChunkSize];
            for (int start = 0; start < points.Length; start += ChunkSize)
            {
                int count = Math.Min(ChunkSize, points.Length - start);
                var chunk = new ArraySegment<SdePoint>(points, start, count);
                Array.Fill(pass, true, 0, count);
                bool stop = false;
                foreach (Filter filter in filters ?? Array.Empty<Filter>())
                {
                    if (filter != null && filter.Apply(chunk, pass).IsStop())
                    {
                        stop = true;
                    }
                }
                for (int i = 0; i < count; ++i)
                {
                    (pass[i] ? inside : rest).Add(chunk[i]);
                }
                if (stop || (callback != null
                             && callback(100.0 * (start + count) / points.Length, userData).IsStop()))
                {
                    break;
                }
            }
            outside = rest.ToArray();
            return inside.ToArray();
        }

        private static SdePoint[] Sample(Cloud source, SpatialSamplingParameters parameters, ProgressionDelegate callback, IntPtr userData)
        {
            ArgumentNullException.ThrowIfNull(source);
            double size = parameters.ResolutionInMeter;
            if (!(size > 0))
            {
                return source.Entry.Points;
            }
            var cells = new HashSet<(long, long, long)>();
            var result = new List<SdePoint>();
            foreach (SdePoint p in source.Entry.Points)
            {
                var cell = ((long)Math.Floor(p.X / size), (long)Math.Floor(p.Y / size), (long)Math.Floor(p.Z / size));
                if (cells.Add(cell))
                {
                    result.Add(p);
                }
            }
            callback?.Invoke(100.0, userData);
            return result.ToArray();
        }

        private static SdePoint[] Subtract(Cloud source, Cloud subtrahend)
        {
            ArgumentNullException.ThrowIfNull(source);
            var removed = new HashSet<(double, double, double)>(
                (subtrahend?.Entry.Points ?? Array.Empty<SdePoint>()).Select(p => (p.X, p.Y, p.Z)));
            return source.Entry.Points.Where(p => !removed.Contains((p.X, p.Y, p.Z))).ToArray();
        }
    }

    /// <summary>Settings of the cloud subtraction.</summary>
    public sealed class SdeCloudSubtractionOperator
    {
        public bool RecomputeBoundingBox { get; set; }
    }

    public sealed class SpatialSamplingParameters
    {
        public double ResolutionInMeter { get; set; }
    }
}
