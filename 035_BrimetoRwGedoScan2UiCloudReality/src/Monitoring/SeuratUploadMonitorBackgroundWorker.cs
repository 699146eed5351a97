/*
 * Runs as a hosted background service. About once per second it polls the activities service and
 * mirrors the Seurat executions into the shared Uploads collection provided by
 * ISeuratUploadCollections. On the worker side it keeps its own dictionary of job view models
 * keyed by execution id. Every add, update and remove on the collection is sent to the dispatcher
 * captured at construction, so the observable collection is changed on that dispatcher's thread.
 * Monitoring never starts if the service cannot initialize, and the loop ends on cancellation or
 * on the first exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Brimeto.Rw.GedoScan2.Cloud;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService;
using Brimeto.Callarel.Activities;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Monitoring
{
    /// <summary>
    /// Monitors the progress and states of <see cref="SeuratUploadJobViewModel"/>s.
    /// </summary>
    public sealed class SeuratUploadMonitorBackgroundWorker : BackgroundService
    {
        /// <summary>
        /// Delay after which to update upload job values.
        /// </summary>
        public const int UpdateDelayMilliseconds = 1000;

        private readonly ILogger<SeuratUploadMonitorBackgroundWorker> _logger;
        private readonly IBrimetoAuthenticationService _auth;
        private readonly ICallarelActivitiesService _service;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Read and written only by the polling loop. It is the worker's record of which execution
        /// ids are already shown.
        /// </summary>
        private readonly Dictionary<string, SeuratUploadJobViewModel> _uploads;

        public SeuratUploadMonitorBackgroundWorker(
            IBrimetoAuthenticationService auth,
            ICallarelActivitiesService service,
            ISeuratUploadCollections uploadCollections,
            ILogger<SeuratUploadMonitorBackgroundWorker> logger)
        {
            _auth = auth ?? throw new ArgumentNullException(nameof(auth));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Captures the dispatcher of the thread that builds the worker, so the collection
            // changes run on that thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _uploads = new Dictionary<string, SeuratUploadJobViewModel>();

            this.Uploads = uploadCollections.Uploads;
        }

        /// <inheritdoc />
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Yields at once, so the host's start returns while the rest of the method runs as a
            // continuation.
            await Task.Yield();

            if (!_service.EnsureInitialized())
            {
                // Only a false IsInstalled is logged as "not installed". Any other value is logged
                // as an initialization failure.
                if (_service.IsInstalled == false)
                {
                    _logger.LogInformation("Brimeto.Callarel.Activities services not installed, disable background worker");
                }
                else
                {
                    _logger.LogWarning("Brimeto.Callarel.Activities services initialization failed, disable background worker");
                }

                return;
            }

            await _auth.EnsureInitializedAsync().ConfigureAwait(false);

            _logger.LogInformation("Start monitoring...");

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // While logged out, an empty result makes UpdateExecutions remove every
                    // tracked job.
                    var executions = _auth.IsLoggedIn
                        ? _service.GetSeuratExecutions()
                        // clear list when logged out
                        : Array.Empty<Execution>();
                    UpdateExecutions(executions);

                    // SuppressThrowing turns cancellation during the delay into a normal return,
                    // and the loop condition then ends monitoring.
                    await Task.Delay(UpdateDelayMilliseconds, stoppingToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
                }
                catch (Exception ex)
                {
                    // Any error in polling or applying updates ends the loop for good. The worker
                    // stays stopped until the host restarts it.
                    _logger.LogError(ex, "monitoring failed, stopping...");
                    break;
                }
            }

            _logger.LogInformation("Stop monitoring");
        }

        /// <summary>
        /// Adds unseen ids, updates changed ones, then removes tracked ids missing from this poll.
        /// For example, tracked {a, b} and polled {b, c} adds c, updates b if it changed, and
        /// removes a.
        /// </summary>
        private void UpdateExecutions(IEnumerable<Execution> executions)
        {
            HashSet<string> ids = new HashSet<string>();

            foreach (Execution execution in executions)
            {
                var id = execution.Id;
                ids.Add(id);

                if (!_uploads.TryGetValue(id, out var upload))
                {
                    upload = new SeuratUploadJobViewModel(execution);
                    _logger.LogInformation("Adding {upload}", upload);
                    // The dictionary is updated before the synchronous Invoke, so it already
                    // matches the collection when the add runs.
                    _uploads[upload.Id] = upload;
                    _dispatcher.Invoke(() => AddNew(upload));
                }
                else if (upload.NeedsUpdate(execution))
                {
                    // The update runs on the dispatcher because UpdateProperties raises
                    // PropertyChanged, which reaches the collection's listeners and bindings.
                    _dispatcher.Invoke(() => Update(upload, execution));
                    _logger.LogDebug("Update {upload}", upload);
                }
            }

            // Copied with ToArray so the loop can remove entries from the dictionary without
            // changing it while it is enumerated.
            var removedItems = _uploads.Values.Where(w => !ids.Contains(w.Id)).ToArray();
            foreach (var upload in removedItems)
            {
                _logger.LogInformation("Remove {upload}", upload);
                _uploads.Remove(upload.Id);
                _dispatcher.Invoke(() => Remove(upload));
            }
        }

        private ObservableCollection<ISeuratUploadJob> Uploads
        {
            get;
        }

        private void AddNew(SeuratUploadJobViewModel upload)
        {
            this.Uploads.Add(upload);
        }

        private static void Update(SeuratUploadJobViewModel upload, Execution updatedExecution)
        {
            upload.UpdateProperties(updatedExecution);
        }

        private void Remove(SeuratUploadJobViewModel upload)
        {
            this.Uploads.Remove(upload);
        }
    }
}
