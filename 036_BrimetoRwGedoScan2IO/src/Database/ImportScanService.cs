/*
 * Imports laser-scan files of one format, chosen by Source, into the SDE database and returns one
 * metadata record per stored scan, tagged with the measurement name and a scan name. ImportFiles
 * checks its input, derives names from the file names and hands off to a per-format importer that
 * fills a list of scan IDs. The TDX, ASCII and E57 importers rebuild the names, because one file
 * may give several scans. SCN and ASCII progress counts points over all files, while LAS, TDX and
 * E57 progress places each file's percentage in its slice of 0 to 100.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.Utils.Progress;
using Brimeto.Rw.DataExchange;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.IO.Project.SDE;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.CsvFiles.PtsScanPoints;
using Brimeto.Sde;
using Brimeto.Sde.Ext;

namespace Brimeto.Rw.GedoScan2.IO.Database {
    using Database = Brimeto.Sde.Database;

    /// <summary>
    /// Matches CloudId values by their Id rather than by object reference, so Except in
    /// ImportSingleLas can find the clouds that are new since the snapshot.
    /// </summary>
    internal class CloudIdComparer : IEqualityComparer<CloudId> {

        public bool Equals(CloudId x, CloudId y) {
            if (ReferenceEquals(x, y)) {
                return true;
            }
            if (x == null || y == null) {
                return false;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(CloudId obj) {
            return obj.Id.GetHashCode();
        }
    }

    public class ImportScanService {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ImportScanService));
        /// <summary>
        /// Upper bound on the points per stored scan for ASCII imports; a larger file is split into
        /// several scans of at most this many points.
        /// </summary>
        private readonly Int32 _maxNumberOfPoints;

        public ImportScanService(MeasurementSource source, Database sdeDatabase, Boolean histogramEqualization,
            Int32 maxNumberOfPts) {
            Source = source;
            SdeDatabase = sdeDatabase;
            HistogramEqualization = histogramEqualization;
            _maxNumberOfPoints = maxNumberOfPts;
        }

        /// <summary>
        /// Source of the scans
        /// </summary>
        public MeasurementSource Source { get; }

        public Database SdeDatabase { get; }

        public Boolean HistogramEqualization { get; }

        /// <summary>
        /// Needs at least one file, a non-blank measurement name and a loaded project. Returns null
        /// when cancelled, after removing the scans already stored; otherwise returns one
        /// SdeScanMetaData per scan, in import order.
        /// </summary>
        public SdeScanMetaData[] ImportFiles(String[] filenames, String measurementName, IProgress<Int32> progressCallback, CancellationToken ct) {
            if (filenames == null || filenames.Length == 0) {
                throw new ArgumentException("no files to import", nameof(filenames));
            }
            if (String.IsNullOrWhiteSpace(measurementName)) {
                throw new ArgumentException("invalid measurement name '" + measurementName + "'", nameof(measurementName));
            }
            if (GedoScan2Project.Current == null) {
                throw new InvalidOperationException("no project loaded");
            }
            // Default names, one per file; LAS and SCN imports keep these, while the other formats
            // replace them with one name per produced scan.
            Int32 nFiles = filenames.Length;
            var names = new String[nFiles];
            for (int i = 0; i < nFiles; ++i) {
                names[i] = Path.GetFileNameWithoutExtension(filenames[i]);
            }
            List<ScanId> sdeScans;

            switch (Source) {
                case MeasurementSource.ImportedFromLas:
                    ImportMultipleLas(filenames, names, out sdeScans, progressCallback, ct);
                    break;
                case MeasurementSource.ImportedFromScn:
                    ImportMultipleScn(filenames, names, out sdeScans, progressCallback, ct);
                    break;
                case MeasurementSource.ImportedFromTdx:
                    ImportMultipleTdx(filenames, out names, out sdeScans, progressCallback, ct);
                    break;
                case MeasurementSource.ImportedFromAscii:
                    ImportMultiplePts(filenames, out names, out sdeScans, progressCallback, ct);
                    break;
                case MeasurementSource.ImportedFromE57:
                    ImportMultipleE57(filenames, out names, out sdeScans, progressCallback, ct);
                    break;
                default:
                    throw new NotSupportedException("Unknown extension: " + FileUtils.GetCommonExtension(filenames));
            }
            // Null entries, such as a LAS result for a file skipped on cancellation, are filtered
            // out before removal.
            if (ct.IsCancellationRequested) {
                Database.RemoveIdList(sdeScans.Where(scan => scan != null));
                return null;
            }
            // Scans and names must pair up one to one; e.g. three SCN files, one of which holds no
            // points, give two scans against three names and throw here.
            if (sdeScans.Count != names.Length) {
                throw new InvalidOperationException("Unexpected number of scans imported by SDE");
            }
            var metaData = new SdeScanMetaData[sdeScans.Count];
            for (int i = 0; i < sdeScans.Count; i++) {
                metaData[i] = new SdeScanMetaData(sdeScans[i].Id, measurementName, names[i]);
            }
            return metaData;
        }

        /// <summary>
        /// All readers are opened first, so the total point count (e.g. 1,000 + 3,000 = 4,000) can
        /// size the shared progress before any point is stored. Null results are left out, and the
        /// loop stops after the first file during which cancellation was seen.
        /// </summary>
        private void ImportMultipleScn(String[] filenames, String[] names, out List<ScanId> scans, IProgress<Int32> progressCallback, CancellationToken ct) {
            Int32 nScans = filenames.Length;
            Int64 nPoints = 0;
            scans = new List<ScanId>();
            ScanPointReader[] readers = new ScanPointReader[nScans];
            try {
                for (int i = 0; i < nScans; i++) {
                    readers[i] = new ScanPointReader(File.OpenRead(filenames[i]));
                    nPoints += readers[i].Count;
                }
            } catch {
                DisposeReaders(readers);
                throw;
            }
            Logger.InfoFormat("Importing {0} scn files with {1} scan points total.", nScans, nPoints);
            EnumeratorProgress progress = new EnumeratorProgress(progressCallback, nPoints);
            for (int i = 0; i < nScans; i++) {
                Logger.InfoFormat("Importing '{0}' with {1} points...", names[i], readers[i].Count);
                var scan = ImportSingleScn(readers[i], SdeDatabase, progress, ct);
                if (scan != null) {
                    scans.Add(scan);
                }
                if (ct.IsCancellationRequested) {
                    // A reader whose import was skipped on cancellation is still open; disposing
                    // a reader twice is harmless.
                    DisposeReaders(readers.Skip(i));
                    break;
                }
            }
        }

        /// <summary>
        /// Streams one SCN file into a new SDE scan and disposes the reader. Returns null when
        /// cancelled before or during reading, or when the file has no points.
        /// </summary>
        private static ScanId ImportSingleScn(ScanPointReader reader, Database database, EnumeratorProgress progress, CancellationToken ct) {
            if (ct.IsCancellationRequested) {
                return null;
            }
            using (reader)
            using (var sdeStream = new ScanStream2(database, 1024)) {
                Boolean firstPoint = true;
                Double dx = 0, dy = 0, dz = 0;
                foreach (ScanPoint3D point in reader.ReadAll()) {
                    if (ct.IsCancellationRequested) {
                        return null;
                    }
                    // The first point becomes the scan origin. With a first point at (1000.5,
                    // 2000.0, 10.0), a later point at (1001.5, 2000.0, 10.2) is stored as (1.0,
                    // 0.0, 0.2), and the origin is set as PositionInMeter after Close.
                    if (firstPoint) {
                        dx = point.X;
                        dy = point.Y;
                        dz = point.Z;
                        firstPoint = false;
                    }
                    sdeStream.AddPoint(
                        point.X - dx,
                        point.Y - dy,
                        point.Z - dz,
                        reflection: point.Intensity);
                    // Advances the shared progress once per point, matching the total summed from
                    // the reader counts.
                    progress.Update();
                }
                if (sdeStream.PointCount == 0) {
                    return null;
                }
                var scan = sdeStream.Close();
                scan.PositionInMeter = new Point3D(dx, dy, dz);
                return scan;
            }
        }

        /// <summary>
        /// LAS point counts are not known beforehand, so progress comes from each file's own
        /// percentage. Every result is added, even a null one, and the loop stops once cancellation
        /// is seen after a file.
        /// </summary>
        private void ImportMultipleLas(String[] filenames, String[] names, out List<ScanId> scans, IProgress<Int32> progressCallback, CancellationToken ct) {
            scans = new List<ScanId>();
            Int32 nScans = filenames.Length;
            Logger.InfoFormat("Importing {0} las files with unknown number of scan points.", nScans);
            for (int i = 0; i < nScans; i++) {
                Logger.InfoFormat("Importing '{0}'...", names[i]);
                scans.Add(ImportSingleLas(filenames[i], i, nScans, SdeDatabase, progressCallback, ct));
                if (ct.IsCancellationRequested) {
                    break;
                }
            }
        }

        /// <summary>
        /// Imports one LAS file through the database's own importer and returns its scan ID, or
        /// null if cancellation was already requested.
        /// </summary>
        private static ScanId ImportSingleLas(String filename, Int32 index, Int32 numberOfScans, Database database, IProgress<Int32> progressCallback, CancellationToken ct) {
            if (ct.IsCancellationRequested) {
                return null;
            }
            // Snapshot of the existing clouds, compared after the import to find the clouds that
            // the import added.
            var preCloudIds = database.GetCloudIdList().ToArray();
            // Maps this file's 0 to 100 onto its slice of the total: file 1 of 4 starts at 25, and
            // 50 percent inside it reports 25 + 12.5, truncated to 37.
            Double progressOffset = 100.0 * index / numberOfScans;
            Database.ScanCloudListResult result = database.ImportLas(filename,
                (percentage, data) => {
                    progressCallback.Report((Int32)(progressOffset + percentage / numberOfScans));
                    // Returning the cancel result lets the database importer stop as soon as the
                    // token is cancelled.
                    return (ct.IsCancellationRequested ? SdeCallbackResult.SDE_CALLBACK_CANCEL : SdeCallbackResult.SDE_CALLBACK_OK);
                });
            // A non-empty cloud map is logged, then every cloud that was not in the snapshot is
            // removed, so the import leaves only its scan behind.
            if (result.cloudLayer != null && result.cloudLayer.Count > 0) {
                foreach (KeyValuePair<CloudId, Byte> pair in result.cloudLayer) {
                    Logger.WarnFormat("LAS import returned non-empty cloud map: {1} <- {0}", pair.Key, pair.Value);
                }
                var orphanedCloudIds = database.GetCloudIdList().Except(preCloudIds, new CloudIdComparer()).ToArray();
                foreach (CloudId cloudId in orphanedCloudIds) {
                    Logger.WarnFormat("Removing excess cloud {0}", cloudId.Id);
                    Database.RemoveId(cloudId);
                }
            }
            return result.scanId;
        }

        /// <summary>
        /// Each TDX file can yield several scans, each with its own name, so names are collected
        /// per item rather than per file. Cancellation stops both the item loop and the file loop.
        /// </summary>
        private void ImportMultipleTdx(String[] filenames, out String[] names, out List<ScanId> scans, IProgress<Int32> progressCallback, CancellationToken ct) {
            Int32 nScans = filenames.Length;
            Logger.InfoFormat("Importing {0} tdx files.", nScans);
            var namesList = new List<String>();
            scans = new List<ScanId>();
            for (int i = 0; i < nScans; i++) {
                Logger.InfoFormat("Importing '{0}'...", filenames[i]);
                foreach (TdxImportItem item in ImportSingleTdx(filenames[i], i, nScans, SdeDatabase, progressCallback, ct)) {
                    namesList.Add(item.Name);
                    scans.Add(item.ScanId);
                    if (ct.IsCancellationRequested) {
                        break;
                    }
                }
                if (ct.IsCancellationRequested) {
                    break;
                }
            }
            names = namesList.ToArray();
        }

        /// <summary>
        /// Scales the TDX importer's percentage into this file's slice, as in the LAS path.
        /// Progress&lt;T&gt; runs the handler on the synchronization context captured here, or on
        /// the thread pool if there is none, so reports may arrive later than the step that raised
        /// them.
        /// </summary>
        private static IEnumerable<TdxImportItem> ImportSingleTdx(String filename, Int32 index, Int32 numberOfScans, Database sdeDatabase, IProgress<Int32> progressCallback, CancellationToken ct) {
            if (ct.IsCancellationRequested) {
                return Enumerable.Empty<TdxImportItem>();
            }
            IProgress<Int32> progress = new Progress<Int32>(percent =>
                progressCallback.Report((Int32)(100.0 * index / numberOfScans + 
                    (Double)percent / numberOfScans)));
            var import = new TdxImport(sdeDatabase, filename);
            return import.ImportScans(progress, ct);
        }

        /// <summary>
        /// Scans from one file are named after the file with a running suffix: 'tunnel.e57' with
        /// three scans gives 'tunnel', 'tunnel_1' and 'tunnel_2'.
        /// </summary>
        private void ImportMultipleE57(String[] filenames, out String[] names, out List<ScanId> scans, IProgress<Int32> progressCallback, CancellationToken ct) {
            scans = new List<ScanId>();
            Int32 nScans = filenames.Length;
            List<String> namesList = new List<String>(nScans);
            Logger.InfoFormat("Importing {0} e57 files with unknown number of scan points.", nScans);
            for (int i = 0; i < nScans; i++) {
                String scanName = Path.GetFileNameWithoutExtension(filenames[i]);
                Logger.InfoFormat("Importing '{0}'...", scanName);
                Int32 pos = 0;
                foreach (var scan in ImportSingleE57(filenames[i], i, nScans, SdeDatabase, progressCallback, ct)) {
                    scans.Add(scan);
                    String name = pos > 0 ? scanName + "_" + pos : scanName;
                    namesList.Add(name);
                    pos++;
                }
                if (ct.IsCancellationRequested) {
                    break;
                }
            }
            names = namesList.ToArray();
        }

        /// <summary>
        /// Uses the same progress slicing and cancel callback as the LAS import, and returns the
        /// scan IDs the database importer produced, or none if cancelled before the start.
        /// </summary>
        private static IEnumerable<ScanId> ImportSingleE57(String filename, Int32 index, Int32 numberOfScans, Database database, IProgress<Int32> progressCallback, CancellationToken ct) {
            if (ct.IsCancellationRequested) {
                return Enumerable.Empty<ScanId>();
            }
            Double progressOffset = 100.0 * index / numberOfScans;
            return database.ImportE57(filename,
                (percentage, data) => {
                    progressCallback.Report((Int32)(progressOffset + percentage / numberOfScans));
                    return (ct.IsCancellationRequested ? SdeCallbackResult.SDE_CALLBACK_CANCEL : SdeCallbackResult.SDE_CALLBACK_OK);
                });
        }

        /// <summary>
        /// The first pass opens each file to sum point counts for progress and, with equalization
        /// on, builds that file's intensity lookup. The second pass imports each file, splits it
        /// into scans of at most the configured size and names them as in the E57 path.
        /// </summary>
        private void ImportMultiplePts(String[] filenames, out String[] names, out List<ScanId> scans, IProgress<Int32> progressCallback, CancellationToken ct) {
            scans = new List<ScanId>();
            // open readers
            Int32 nScans = filenames.Length;
            Int64 nPoints = 0;
            PtsReader[] readers = new PtsReader[nScans];
            IDictionary<UInt16, Single>[] cdfs = new IDictionary<UInt16, Single>[nScans];
            try {
                for (int i = 0; i < nScans; i++) {
                    readers[i] = new PtsReader(filenames[i]);
                    nPoints += readers[i].TotalCount;
                    // Building the lookup reads the whole file and disposes the reader, so a fresh
                    // reader is opened for the import pass.
                    if (HistogramEqualization) {
                        cdfs[i] = ComputeHistogramEqualization(readers[i]);
                        readers[i] = new PtsReader(filenames[i]);
                    }
                }
            } catch {
                DisposeReaders(readers);
                throw;
            }
            Logger.InfoFormat("Importing {0} pts files with {1} scan points total.", nScans, nPoints);
            EnumeratorProgress progress = new EnumeratorProgress(progressCallback, nPoints);
            List<String> namesList = new List<String>();
            for (int i = 0; i < nScans; ++i) {
                String scanName = Path.GetFileNameWithoutExtension(filenames[i]);
                Logger.InfoFormat("Importing '{0}' with {1} points...", scanName, readers[i].TotalCount);
                using (PtsReader reader = readers[i]) {
                    Int32 pos = 0;
                    var imported = ImportSinglePts(reader, cdfs[i], SdeDatabase, progress, ct, _maxNumberOfPoints);
                    // An import cancelled before it starts returns null, which is treated here as no scans.
                    foreach (var scan in imported ?? Enumerable.Empty<ScanId>()) {
                        scans.Add(scan);
                        String name = pos > 0 ? scanName + "_" + pos : scanName;
                        namesList.Add(name);
                        pos++;
                    }
                    if (ct.IsCancellationRequested) {
                        DisposeReaders(readers.Skip(i + 1));
                        break;
                    }
                }
            }
            names = namesList.ToArray();
        }

        /// <summary>
        /// Streams points into SDE scans and starts a new scan every maxNumberOfPoints points, each
        /// with its own origin at its first point. Returns the finished scans, which after a
        /// cancellation are those stored so far, or null if cancelled before the start.
        /// </summary>
        private static List<ScanId> ImportSinglePts(PtsReader reader, IDictionary<UInt16, Single> cdf, Database database, EnumeratorProgress progress, CancellationToken ct, Int32 maxNumberOfPoints) {
            if (ct.IsCancellationRequested) {
                return null;
            }
            Func<ScanPoint3D, Single> lookupReflection;
            // Without a lookup, the reader's intensity is stored as is. With one, the raw
            // reflection value is replaced by its cumulative density, which exists for every value
            // in the file because the lookup was built from the same file.
            if (cdf == null) {
                lookupReflection = p => p.Intensity;
            } else {
                lookupReflection = p => cdf[p.Reflection];
            }

            List<ScanId> scans = new List<ScanId>();
            ScanStream2 scanStream = null;
            Boolean newStream = true;
            Double dx = 0;
            Double dy = 0;
            Double dz = 0;
            Int32 streamCount = 0;
            using (reader) {
                try {
                    foreach (var point in reader.EnumerateAllScanPoints()) {
                        if (ct.IsCancellationRequested) {
                            return scans;
                        }
                        if (newStream) {
                            scanStream = new ScanStream2(database, 1024);
                            Logger.Debug("Open new Sde.ScanStream @ " + point);
                            dx = point.X;
                            dy = point.Y;
                            dz = point.Z;
                            newStream = false;
                        }
                        Single reflection = lookupReflection(point);
                        scanStream.AddPoint(
                            point.X - dx,
                            point.Y - dy,
                            point.Z - dz,
                            reflection);
                        progress.Update();
                        streamCount++;
                        // Splitting example: with a limit of 3 and 7 points, scans of 3, 3 and 1
                        // points are stored. The counter and stream are reset so that the next
                        // point opens a new scan and a new origin.
                        if (streamCount >= maxNumberOfPoints) {
                            FinishSdeScan(scanStream, dx, dy, dz, scans);
                            scanStream = null;
                            newStream = true;
                            streamCount = 0;
                        }
                    }
                    // Stores the last partial scan. After an exact multiple of the limit the
                    // stream is already null, so no empty scan is added.
                    if (scanStream != null) {
                        FinishSdeScan(scanStream, dx, dy, dz, scans);
                        scanStream = null;
                    }
                    return scans;
                } finally {
                    // Disposes a stream still open after cancellation or an exception; finished
                    // streams were set to null, so none is disposed twice.
                    scanStream?.Dispose();
                }
            }
        }

        /// <summary>
        /// Closes the stream into a scan, sets the scan's origin and adds it to the list; a null
        /// stream or a null result from Close adds nothing.
        /// </summary>
        private static void FinishSdeScan(ScanStream2 sdeStream, Double dx, Double dy, Double dz, List<ScanId> scans) {
            if (sdeStream == null) {
                return;
            }
            using (sdeStream) {
                ScanId scan = sdeStream.Close();
                if (scan == null) {
                    return;
                }
                scan.PositionInMeter = new Point3D(dx, dy, dz);
                scans.Add(scan);
                Logger.DebugFormat("Closing Sde.ScanStream with {0} points", scan.PointCount);
            }
        }

        /// <summary>
        /// Reads every point's raw reflection into a histogram and returns its cumulative densities
        /// keyed by reflection value, for use as a per-file intensity lookup. It consumes and
        /// disposes the reader, and logs the bin count, the value count and the elapsed time.
        /// </summary>
        private static IDictionary<UInt16, Single> ComputeHistogramEqualization(PtsReader reader) {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            using (reader) {
                Histogram<UInt16> hist = new Histogram<UInt16>();
                foreach (UInt16 intensity in reader.EnumerateAllScanPoints().Select(s => s.Reflection)) {
                    hist.Add(intensity);
                }
                var cdf = hist.GetCumulativeDensities();
                stopwatch.Stop();
                Logger.InfoFormat("Histogram Equalization ({0} bins over {1} values) computed in {2}", hist.BinCount,
                    hist.AddedItemsCount, stopwatch.Elapsed);
                return cdf;
            }
        }

        /// <summary>
        /// Disposes every reader that is not null.
        /// </summary>
        private static void DisposeReaders(IEnumerable<IDisposable> readers) {
            foreach (IDisposable reader in readers) {
                reader?.Dispose();
            }
        }

    }
}
