/*
 * Copies a measurement's files into another measurement node's folder as a cancellable progress
 * task. The constructor builds the file list for the command type and totals its bytes: raw scan
 * data with its trolley, IMU and GNSS side files for Copy, or preprocessed scan files for
 * Synchronization. Run copies the files one by one, reporting a percentage, then bulk-copies any
 * raw scans. Finally it refreshes the target node's matching content status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.IO.RawDataImport;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements.Scans;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements.Copy
{
    // ReSharper disable once InconsistentNaming
    class CopyDataTask : IProgressTask
    {
        /// <summary>
        /// The node to which files will be copied
        /// </summary>
        private readonly MeasurementNodeViewModel _target;
        /// <summary>
        /// This is a folder named after the target header, under the project's scan data directory
        /// for Copy or under its preprocessed directory for Synchronization.
        /// </summary>
        private readonly string _targetDir;
        private readonly FileInfo[] _sourceFiles;
        /// <summary>
        /// The sum of all source file lengths and raw scan sizes, used as the denominator of the
        /// per-file percentage.
        /// </summary>
        private readonly long _totalSize;
        /// <summary>
        /// It is empty for Synchronization, and Run uses its length to choose between a bulk scan
        /// copy with a raw status refresh and a preprocessed status refresh.
        /// </summary>
        private readonly IRawScan[] _rawScans;
        /// <summary>
        /// Constructor for <see cref="CopyDataTask"/>
        /// </summary>
        /// <param name="source">The <see cref="MeasurementNodeViewModel"/> to be copied</param>
        /// <param name="target">The <see cref="MeasurementNodeViewModel"/> to which the data of the source node is copied</param>
        /// <param name="commandType">The action that triggered this new MeasurementNode</param>
        public CopyDataTask(MeasurementNodeViewModel source, MeasurementNodeViewModel target, CommandType commandType)
    {
        _target = target;
        var files = new List<FileInfo>();
        if (commandType == CommandType.Copy)
        {
            _targetDir = Path.Combine(GedoScan2Project.Current.ScanDataDirectory, target.Header);
            // A node that has a mother node takes the raw data from the mother instead of its own.
            var data = source.MotherNode != null ? source.MotherNode.RawData : source.RawData;
            files.Add(new FileInfo(data.ScanGeoFilename));
            files.AddRange(data.TrolleyCsvFilenames.Select(s => new FileInfo(s)));
            if (data.HasImuData)
            {
                // The .imu file is expected beside the IMU metadata file with the same base name,
                // so a metadata file D/run1.x gives D/run1.imu.
                var directory = Path.GetDirectoryName(data.IMUMetaDataFilename);
                var dirWithoutExtension = Path.GetFileNameWithoutExtension(data.IMUMetaDataFilename);
                var fileName = Path.Combine(directory, dirWithoutExtension + ".imu");

                files.Add(new FileInfo(data.IMUMetaDataFilename));
                files.Add(new FileInfo(fileName));
                if (data.HasGnssData)
                {
                    // The GNSS side file takes its base name from the GNSS metadata file but its
                    // folder from the IMU metadata file, and it uses the .js extension.
                    fileName = Path.Combine(directory, Path.GetFileNameWithoutExtension(data.GnssMetaDataFilename) + ".js");
                    files.Add(new FileInfo(fileName));
                }
            }

            _rawScans = data.EnumerateRawScans().ToArray();
        }
        else if (commandType == CommandType.Synchronization)
        {
            _targetDir = Path.Combine(GedoScan2Project.Current.PreprocessedDirectory, target.Header);
            var data = source.PreprocessedData;
            files.Add(new FileInfo(data.ScanGeoFilename));
            files.AddRange(data.TrolleyCsvFilenames.Select(s => new FileInfo(s)));
            files.AddRange(data.EnumeratePreprocessedScans());
            _rawScans = new IRawScan[0];
            
        }
        else
            throw new NotSupportedException(commandType.ToString());

        _sourceFiles = files.ToArray();
        // The total is computed once here, and FileInfo.Length throws for a file that does not
        // exist, so a missing source fails at construction before anything is copied.
        _totalSize = files.Sum(s => s.Length) + _rawScans.Sum(s => s.SizeInBytes);
    }

    public void Run(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
    {
        Directory.CreateDirectory(_targetDir);
        long fileSizes = 0;
        foreach (var file in _sourceFiles)
        {
            // Cancellation is checked only between files; files already copied stay in the target
            // folder and no status refresh follows.
            if (ct.IsCancellationRequested)
                return;
            var fileName = file.Name;
            // Progress counts the bytes finished before the current file, so with files of 30 and
            // 70 bytes the second is reported at 30 percent.
            var progressPercent = (int) (100.0 * fileSizes / _totalSize);
            var progressInfo = new ProgressInfo(fileName, progressPercent);
            progressCallback.Report(progressInfo);
            var targetFile = Path.Combine(_targetDir, fileName);
            // CopyTo without overwrite throws when the target folder already has a file of that
            // name.
            file.CopyTo(targetFile);
            fileSizes += file.Length;
        }

        // only copy in raw scan
        if (_rawScans.Length > 0)
        {
            // Scan copy progress is forwarded as its own percentage, without the offset of the
            // files copied above.
            var progress = new Progress<int>(i =>
            {
                 progressCallback.Report(new ProgressInfo(progress: i));
            });
            ScanCopyService.BulkCopy(_rawScans, _targetDir, progress, ct);
            _target.UpdateRawDataContentStatus();

        }
        else
        {
            _target.UpdatePreprocessedDataContentStatus();
        }
    }
}
}
