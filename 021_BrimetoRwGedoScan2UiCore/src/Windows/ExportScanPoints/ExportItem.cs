/*
 * Describes one scan or point cloud chosen for export and later resolves it to its database
 * object. The public constructors copy the display data and remember the id plus which lookup to
 * use. Scans and linked scans go through the scan lookup and allow TDX; clouds go through the
 * cloud lookup and do not. LoadPointSet must then be called exactly once with the project database
 * before PointSet or DbObject may be read, and both throw InvalidOperationException until then.
 */
using System;
using System.IO;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints {
    public class ExportItem {
        private readonly Guid _id;
        private readonly Action<Database> _loaderAction;

        private DbObject _dbObject;
        private IMergeablePointSet _pointSet;

        public ExportItem(IScan scan)
            : this(scan.Measurement, scan.Name, scan.PointCount) {
            _id = scan.ScanId;
            _loaderAction = LoadFromScanId;
            IsTdxSupported = true;
        }

        public ExportItem(ILinkedScan scan)
            : this(scan.Measurement, scan.Name, scan.PointCount) {
            _id = scan.ScanId;
            _loaderAction = LoadFromScanId;
            IsTdxSupported = true;
        }

        public ExportItem(ICloud cloud)
            : this(cloud.Analysis3DHeader, cloud.Name, cloud.PointCount) {
            _id = cloud.CloudId;
            _loaderAction = LoadFromCloudId;
            IsTdxSupported = false;
        }

        /// <summary>
        /// Every item needs a non-blank header and name and a point count other than zero;
        /// otherwise an ArgumentException lists all three values.
        /// </summary>
        private ExportItem(string parentHeader, string name, long pointCount) {
            if (string.IsNullOrWhiteSpace(parentHeader) || string.IsNullOrWhiteSpace(name) || pointCount == 0L) {
                // ReSharper disable once NotResolvedInText
                throw new ArgumentException($"parent={parentHeader} | name={name} | n={pointCount}");
            }

            ParentHeader = parentHeader;
            Name = name;
            PointCount = pointCount;
        }

        public string ParentHeader { get; }
        public string Name { get; }
        public long PointCount { get; }
        public bool IsTdxSupported { get; }

        [Obsolete("SDE handles this interface somewhat different, maybe. Avoid, if possible!")]
        public IMergeablePointSet PointSet {
            get {
                if (_pointSet == null) {
                    throw new InvalidOperationException("point sets not loaded");
                }

                return _pointSet;
            }
        }

        public DbObject DbObject {
            get {
                if (_dbObject == null) {
                    throw new InvalidOperationException("point sets not loaded");
                }

                return _dbObject;
            }
        }

        internal void LoadPointSet(Database db) {
            // A second load is refused, even for the same database.
            if (_pointSet != null) {
                throw new InvalidOperationException("point set already loaded");
            }

            _loaderAction.Invoke(db);
            // A lookup that yields no object leaves the fields null and ends in an
            // InvalidDataException naming the id.
            if (_pointSet == null || _dbObject == null) {
                throw new InvalidDataException($"failed to load {_id}");
            }
        }

        /// <summary>
        /// The same ScanId object serves as both the point set and the database object.
        /// </summary>
        private void LoadFromScanId(Database db) {
            ScanId scanId = db.GetScan(_id);
            _pointSet = scanId;
            _dbObject = scanId;
        }

        private void LoadFromCloudId(Database db) {
            CloudId cloudId = db.GetCloudId(_id);
            _pointSet = cloudId;
            _dbObject = cloudId;
        }
    }
}
