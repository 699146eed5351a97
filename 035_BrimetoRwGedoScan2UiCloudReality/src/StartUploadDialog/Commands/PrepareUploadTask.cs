/*
 * Exports the chosen tracks, scans and point clouds to files under the request's upload
 * directories and hands them to an upload execution of the activities service. RunAsync writes the
 * tracks first, then the scans and clouds as LAZ files, and reports progress by item count. For a
 * continuous upload the execution is created before any export, each scan or cloud file is
 * announced as soon as it is written, and a copying-completed event follows at the end. Otherwise
 * the execution is created once, after all files exist. On cancellation the execution, if any, and
 * the upload root directory are deleted.
 */
using log4net;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Collections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.RealityCapture;
using Brimeto.Rw.GedoScan2.Core.Utils;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Windows.Progress;
using Brimeto.Sde;
using RealityCaptureClass = Brimeto.Rw.GedoScan2.Core.Utils.RealityCaptureClass;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.StartUploadDialog.Commands;

internal sealed class PrepareUploadTask : IProgressAsyncTask
{
    private readonly ILog _logger;
    private readonly BrimetoSeuratUploadRequest _request;
    private readonly ICallarelActivitiesService _activitiesService;
    private readonly ILinkedTrack[] _linkedTracks;
    private readonly ILinkedScan[] _linkedScans;
    private readonly ICloud[] _clouds;
    private readonly Database _sdeDb;
    /// <summary>
    /// These parameters are shared by every scan and cloud export: LAS 1.4 output with colour.
    /// </summary>
    private readonly LasExportParameters _lazParameters = new(default(SdeUnit))
    {
        LasVersion = SdeLasVersion.LasExportVersion14,
        ExportColor = true,
    };

    public PrepareUploadTask(
        ILog logger,
        BrimetoSeuratUploadRequest request,
        ICallarelActivitiesService activitiesService,
        ILinkedTrack[]? linkedTracks,
        ILinkedScan[]? linkedScans,
        ICloud[]? clouds,
        Database sdeDb
    )
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _request = request ?? throw new ArgumentNullException(nameof(request));
        _activitiesService = activitiesService;
        _linkedTracks = linkedTracks ?? Array.Empty<ILinkedTrack>();
        _linkedScans = linkedScans ?? Array.Empty<ILinkedScan>();
        _clouds = clouds ?? Array.Empty<ICloud>();
        _sdeDb = sdeDb ?? throw new ArgumentNullException(nameof(sdeDb));

        // Directories are created only for the kinds of data that will be written, so a track-only
        // upload gets no point cloud folder.
        if (_linkedTracks.Length > 0)
        {
            Directory.CreateDirectory(request.UploadDataTracksDirectory);
        }

        if (_linkedScans.Length + _clouds.Length > 0)
        {
            Directory.CreateDirectory(request.UploadDataPointCloudsDirectory);
        }
    }

    public async Task RunAsync(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
    {
        // Yielding first returns a pending task to the caller before any export or service call
        // runs.
        await Task.Yield();

        BrimetoSeuratUploadRequest r = _request;

        Callarel.Activities.Execution? execution = null;

        if (r.IsContinuousUpload)
        {
            // Created up front so each file can be announced to the execution as soon as it is
            // written.
            execution = await CreateCallarelExecution(_request);
        }

        int completed = 0;
        // The percentage uses the count before incrementing. For example, with 2 tracks, 1 scan
        // and 1 cloud the total is 4 and the reports are 0, 25, 50 and 75. If all three lists are
        // empty, no loop runs, so the zero total is never divided by.
        int total = _linkedTracks.Length + _linkedScans.Length + _clouds.Length;
        // Tracks are written without a cancellation check and are not announced to the execution.
        foreach (ILinkedTrack linkedTrack in _linkedTracks)
        {
            progressCallback.Report(new ProgressInfo(linkedTrack.Name, 100 * completed++ / total));
            await SaveTrackInStorageAreaAsync(linkedTrack, r);
        }

        foreach (ILinkedScan linkedScan in _linkedScans)
        {
            if (ct.IsCancellationRequested)
            {
                await CancellationCleanupAsync(execution);
                return;
            }

            progressCallback.Report(new ProgressInfo(linkedScan.Name, 100 * completed++ / total));
            var outFile = await SaveScanInStorageAreaAsync(linkedScan, r);
            await RaiseFileReadyForUploadEvent(execution, outFile);
        }

        foreach (ICloud cloud in _clouds)
        {
            if (ct.IsCancellationRequested)
            {
                await CancellationCleanupAsync(execution);
                return;
            }

            progressCallback.Report(new ProgressInfo(cloud.Name, 100 * completed++ / total));
            var outFile = await SaveCloudInStorageAreaAsync(r, cloud);
            await RaiseFileReadyForUploadEvent(execution, outFile);
        }
        
        // A final check covers cancellation during the last export, before any execution is
        // created or completed.
        if (ct.IsCancellationRequested)
        {
            await CancellationCleanupAsync(execution);
            return;
        }

        // Reports 99 percent before the last service call, which may itself take time.
        progressCallback.Report(new ProgressInfo(99));

        if (!r.IsContinuousUpload)
        {
            await CreateCallarelExecution(_request);
        }
        else
        {
            // In this branch the execution is never null, because continuous mode created it at
            // the start.
            await RaiseCopyingCompletedEvent(execution);
        }
    }

    /// <summary>
    /// Deletes the execution first, then tries to remove the upload root directory every 250 ms
    /// while it still exists, for about 4 seconds. Failed attempts are logged and retried, and if
    /// time runs out the directory stays. The first attempt comes only after one delay.
    /// </summary>
    private async Task CancellationCleanupAsync(Callarel.Activities.Execution? execution)
    {
        // Delete the execution
        if (execution is not null)
        {
            _logger.WarnFormat("Cancel {0} delete execution", execution.Id);
            _activitiesService.DeleteExecution(execution.Id);
        }

        // Delete the dir
        var dir = _request.UploadDataRootDirectory;
        var sw = Stopwatch.StartNew();
        while (Directory.Exists(dir) && sw.ElapsedMilliseconds < 4_000)
        {
            await Task.Delay(250);
            try
            {
                _logger.DebugFormat("Delete directory '{0}'", dir);
                Directory.Delete(dir, true);
            }
            catch (Exception e)
            {
                _logger.Error("Cancellation cleanup error", e);
            }
        }

        _logger.InfoFormat("Cancellation cleanup complete '{0}'", dir);
    }

    private async Task<Callarel.Activities.Execution> CreateCallarelExecution(BrimetoSeuratUploadRequest request)
    {
        _logger.Info(" => creating continuous upload execution...");
        var execution = await _activitiesService.CreateSeuratExecutionAsync(request);
        _logger.InfoFormat(" => upload execution {0} was created", execution.Id);
        return execution;
    }

    /// <summary>
    /// In non-continuous mode the execution is null, so no per-file event is raised.
    /// </summary>
    private async ValueTask RaiseFileReadyForUploadEvent(Callarel.Activities.Execution? execution, string file)
    {
        if (execution is null)
            return;

        await _activitiesService.RaiseFileReadyForUploadEvent(execution, file);
    }

    private ValueTask RaiseCopyingCompletedEvent(Callarel.Activities.Execution? execution)
    {
        // Only called in continuous mode after the execution was created, which the null-forgiving
        // operator relies on.
        return _activitiesService.RaiseCopyingCompletedEvent(execution!);
    }

    private async Task SaveTrackInStorageAreaAsync(ILinkedTrack linkedTrack, BrimetoSeuratUploadRequest r)
    {
        // The file is named after the track, and File.Create overwrites, so two tracks with the
        // same name leave only the last one's file.
        var file = Path.Combine(r.UploadDataTracksDirectory, $"{linkedTrack.Name}.track");

        _logger.InfoFormat(" + {0}", file);

        // ReSharper disable PossibleNullReferenceException
        BSplineTrack track = await linkedTrack.GetTrackAsync(TimeSpan.FromSeconds(1));
        await using var stream = File.Create(file);
        // Serialization runs on the thread pool, and the await using disposes the stream only
        // after writing has finished.
        await Task.Run(() => BSplineTrack.ToStream(track, stream));
    }

    private async Task<string> SaveScanInStorageAreaAsync(ILinkedScan scan, BrimetoSeuratUploadRequest r)
    {
        var file = Path.Combine(r.UploadDataPointCloudsDirectory, $"{scan.Name}.laz");

        // Scan names map to file names in the same way, so scans with equal names overwrite each
        // other's LAZ file.
        DbObject dbo = _sdeDb.GetScan(scan.ScanId);

        _logger.InfoFormat(" + {0}", file);

        // ReSharper disable once PossibleNullReferenceException
        await Task.Run(() => _sdeDb.ExportLas(new SingleEnumerable<DbObject>(dbo), file, _lazParameters, null, 0));

        return file;
    }

    private async Task<string> SaveCloudInStorageAreaAsync(BrimetoSeuratUploadRequest r, ICloud cloud)
    {
        var file = Path.Combine(r.UploadDataPointCloudsDirectory, $"{cloud.Name}.laz");

        CloudId cloudId = _sdeDb.GetCloudId(cloud.CloudId);

        // The layer cast to the class enum is only used in the log line below.
        RealityCaptureClass rClass = (RealityCaptureClass)cloudId.Layer;

        _logger.InfoFormat(" + {0}  ({1} {2})", file, cloudId.Layer, rClass);

        await Task.Run(() => _sdeDb.ExportLas(new SingleEnumerable<DbObject>(cloudId), file, _lazParameters, null, 0));

        return file;
    }

    /// <summary>
    /// Wraps one object as a sequence, because ExportLas takes a sequence; each GetEnumerator call
    /// returns a fresh enumerator.
    /// </summary>
    private sealed class SingleEnumerable<T>(T item) : IEnumerable<T>
    {
        public IEnumerator<T> GetEnumerator()
        {
            return new SingleEnumerator<T>(item);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    private sealed class SingleEnumerator<T>(T item) : IEnumerator<T>
    {
        /// <summary>
        /// 0 is before the start and 1 is on the item; anything above 1 is past the end. For
        /// example, MoveNext first sets 1 and returns true, then sets 2 and returns false, while
        /// Current returns default outside state 1.
        /// </summary>
        private int _state;

        object IEnumerator.Current => Current!;
        public T Current => _state == 1 ? item : default!;

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            ++_state;
            return _state == 1;
        }

        public void Reset()
        {
            _state = 0;
        }
    }
}
