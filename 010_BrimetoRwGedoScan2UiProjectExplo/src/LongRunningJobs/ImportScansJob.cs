/*
 * Imports point-cloud scan files into the scan database and attaches one scan node per imported
 * scan to a measurement node. The constructor claims the node and derives the measurement source
 * from the files' common extension. RunInBackgroundThread runs ImportScanService on the background
 * queue and returns the resulting scan metadata array. OnCompleted turns that array into scan
 * nodes, registers each scan in the project and saves the project once.
 */
using System;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.IO.Database;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.IO.Project.SDE;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Sde;
using Brimeto.Sde.Ext;
using SdeDatabase = Brimeto.Sde.Database;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs
{
    public class ImportScansJob : UiBackgroundJobBase
    {
        #region Constants

        /// <summary>
        /// Open-file dialog filter made of label|pattern pairs; every pattern listed here has a
        /// matching case in ExtensionToSource.
        /// </summary>
        public const string FileFilter = "LAS Scan Files|*.las;*.laz" +
            "|Brimeto Data Exchange|*.tdx" +
            "|GEDO Scan Preprocess Files|*.scn" +
            "|E57 (ASTM E2807) Files|*.e57" +
            "|Cyclone PTS (ASCII) Files|*.pts";
        #endregion

        #region Fields

        private readonly SdeDatabase _sdeDatabase;

        #endregion


        #region Ctor

        public ImportScansJob(SdeDatabase sdeDatabase, MeasurementNodeViewModel targetMeasurementNode, string[] filenames, bool histogramEqualization)
            : base(JobQueueType.Background, "ImportScansJob")
        {
            ArgumentNullException.ThrowIfNull(targetMeasurementNode, nameof(targetMeasurementNode));

            if (targetMeasurementNode.BackgroundJob != null)
                throw new ArgumentException("node already has a background job!");

            _sdeDatabase = sdeDatabase;

            targetMeasurementNode.BackgroundJob = this;

            TargetMeasurementNode = targetMeasurementNode;
            Filenames = filenames;
            HistogramEqualization = histogramEqualization;

            // The extension common to the files is lowercased before mapping, so .LAZ and .laz
            // both give LaserScanner; an unsupported extension throws NotSupportedException from
            // the constructor.
            string commonExtension = FileUtils.GetCommonExtension(filenames);
            Source = ExtensionToSource(commonExtension.ToLowerInvariant());
        }

        #endregion


        #region Properties

        public string[] Filenames { get; }
        public bool HistogramEqualization { get; }
        public MeasurementSource Source { get; }
        public MeasurementNodeViewModel TargetMeasurementNode { get; }

        #endregion


        public override JobResult RunInBackgroundThread()
        {
            // Points per preprocessing file is read from application settings when the job runs,
            // not when it is constructed.
            var importer = new ImportScanService(Source, _sdeDatabase, HistogramEqualization, AppSettings.Default.PreprocessingScanPointsPerFile);

            string measurementName = TargetMeasurementNode.Header;

            var sdeMetaData = importer.ImportFiles(Filenames, measurementName, ProgressCallback, CancellationToken);

            // A null result from ImportFiles counts as cancellation; otherwise the metadata array
            // becomes the job result, which OnCompleted casts back to SdeScanMetaData[].
            if (sdeMetaData == null)
                return JobResult.Cancelled;

            return new JobResult(sdeMetaData);
        }

        public override void OnCompleted(JobResult result)
        {
            // important!! this must be cleared!
            TargetMeasurementNode.BackgroundJob = null;

            if (result.WasCancelled)
            {
                // On cancellation or failure the node's Metadata is cleared and no scan nodes are
                // added.
                TargetMeasurementNode.Metadata = null;
                return;
            }

            if (result.HasFailed)
            {
                TargetMeasurementNode.Metadata = null;

                var ex = result.Exception!;

                throw new InvalidOperationException(Name + " failed: " + ex.Message, ex);
            }

            var p = GedoScan2Project.Current;

            // this should not be possible in here, but better be safe
            if (p == null)
                return;


            var mmd = new MeasurementMetadata(TargetMeasurementNode.Header, Source);
            TargetMeasurementNode.Metadata = mmd;

            var sdeScans = (SdeScanMetaData[])result.Result!;

            // For each imported scan, the database supplies the point count and bounding box for
            // its node, and the scan metadata is registered in the project dictionary under its
            // ScanId.
            foreach (var sdeScan in sdeScans)
            {
                var scanObj = _sdeDatabase.GetScan(sdeScan.ScanId);
                long n = scanObj.PointCount;
                var bb = scanObj.BoundingBox;

                var scanNode = new ScanNodeViewModel(mmd, sdeScan, n, bb);
                TargetMeasurementNode.Add(scanNode);

                p.SdeMetaDataDictionary.Add(sdeScan.ScanId, sdeScan);
            }

            // The project is saved only once, after all scan nodes have been added.
            p.Save();
        }

        /// <summary>
        /// Expects a lowercase extension with its leading dot, as produced in the constructor; for
        /// example .scn maps to Geo and .pts to Ascii, and anything else throws
        /// NotSupportedException.
        /// </summary>
        public static MeasurementSource ExtensionToSource(string extension)
        {
            switch (extension)
            {
                case ".scn":
                    return MeasurementSource.Geo;

                case ".las":
                case ".laz":
                    return MeasurementSource.LaserScanner;

                case ".tdx":
                    return MeasurementSource.BrimetoDataExchange;

                case ".pts":
                    return MeasurementSource.Ascii;

                case ".e57":
                    return MeasurementSource.E57;

                default:
                    throw new NotSupportedException(extension);
            }
        }
    }
}
