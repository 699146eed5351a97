/*
 * File view model that loads its content in the background when it is created and again whenever
 * the file is reported changed, retrying while the file cannot be opened. RequestReload starts
 * LoadAsync on the thread pool. The two share _lock, _isReading and _reloadRequestedDuringLoad, so
 * changes that arrive during a load cause one more pass of the same task rather than parallel
 * loads. LoadAsync holds the content semaphore for the whole load, so callers of AquireContentLock
 * wait for consistent content. FileContentStatus goes from Loading to FinishedLoading, or to
 * Failed, after which reload requests are ignored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Brimeto.Rw.Wpf.Core.Utils;

namespace Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles
{
    public abstract class ObservableFileLoaderBase : ObservableFileBase, IObservableFileLoader
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(ObservableFileLoaderBase));
        /// <summary>
        /// With the 1000 ms delay below, an IOException on every attempt marks the file Failed
        /// after 120 attempts, about two minutes.
        /// </summary>
        private const int MaxReadAttempts = 120;
        private const int ReadAttemptMillisecondsDelay = 1000;
        private Task _loadTask;
        /// <summary>
        /// True while a load is pending but the file is not yet open. Requests in that window are
        /// dropped because the coming read will see the latest content.
        /// </summary>
        private bool _isReading;
        private bool _reloadRequestedDuringLoad;
        private readonly object _lock = new object();
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Starts at FinishedLoading so the constructor's first RequestReload takes the branch that
        /// launches a load.
        /// </summary>
        private FileContentStatus _fileContentStatus = FileContentStatus.FinishedLoading;

        protected abstract void LoadContent(FileStream stream);

        protected ObservableFileLoaderBase(string fileName, string fullPath) : base(fileName, fullPath)
        {
            // Loading starts as soon as the object exists. LoadContent runs on a pool thread at
            // least 50 ms later, which can overlap the rest of a derived constructor.
            RequestReload();
        }

        public FileContentStatus FileContentStatus
        {
            get => _fileContentStatus;
            private set
            {
                if (_fileContentStatus != value)
                {
                    _fileContentStatus = value;
                    OnPropertyChanged(nameof(FileContentStatus));
                }
            }
        }

        protected bool Disposed { get; private set; }

        public Task WaitForContentAsync()
        {
            return _loadTask ?? Task.CompletedTask;
        }

        public IDisposable AquireContentLock()
        {
            // LoadAsync takes this same semaphore, so holding the returned lock delays loading.
            // Disposing the lock releases the semaphore once.
            _semaphore.Wait();
            return new DisposableSemaphoreLock(_semaphore);
        }

        public async Task<IDisposable> AquireContentLockAsync()
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            return new DisposableSemaphoreLock(_semaphore);
        }

        public async Task<IDisposable> AquireContentLockAsync(CancellationToken ct)
        {
            await _semaphore.WaitAsync(ct).ConfigureAwait(false);
            return new DisposableSemaphoreLock(_semaphore);
        }

        public async Task<IDisposable> AquireContentLockAsync(int millisecondsTimeout, CancellationToken ct)
        {
            if (!await _semaphore.WaitAsync(millisecondsTimeout, ct).ConfigureAwait(false))
            {
                return null;
            }
            return new DisposableSemaphoreLock(_semaphore);
        }

        protected virtual void OnLoadingFailed(int attempts, int millisecondsBetweenAttempts, Exception exception)
        {
            Dialogs.Show($"Failed to load file: {FullPath}", "Failed to Load File", MessageBoxImage.Error, null);
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            RequestReload();
        }

        protected override void Dispose(bool disposing)
        {
            if (Disposed)
            {
                return;
            }

            Disposed = true;
            base.Dispose(disposing);
        }

        protected void RequestReload()
        {
            lock (_lock)
            {
                // A read that has not yet opened the file will pick up the newest content, so this
                // request needs nothing more.
                if (_isReading)
                {
                    return;
                }

                switch (FileContentStatus)
                {
                    case FileContentStatus.FinishedLoading:
                        _isReading = true;
                        FileContentStatus = FileContentStatus.Loading;
                        _loadTask = Task.Run(LoadAsync);
                        break;

                    // The running load has already opened the file. The flag makes it loop once
                    // more after LoadContent returns instead of starting a second task.
                    case FileContentStatus.Loading:
                        _isReading = true;
                        _reloadRequestedDuringLoad = true;
                        break;
                        
                    case FileContentStatus.Failed:
                        break;

                    default:
                        throw new NotSupportedException(FileContentStatus.ToString());
                }
            }
        }

        private async Task LoadAsync()
        {
            // The semaphore is held across the settle delay and all retries, so lock holders never
            // see half-loaded content.
            using (await AquireContentLockAsync().ConfigureAwait(false))
            {
                // Give 50ms to allow things to settle down maybe, 
                // implicates hickups if changes are made directly to models when saving
                await Task.Delay(50).ConfigureAwait(false);

                var count = 0;
                // Each pass succeeds and returns, stops on Failed, or waits 1000 ms and tries
                // again. Disposing the object ends the loop at its next check.
                while (!Disposed)
                {
                    // important:
                    // this if statement is only allowed to evaluate to "true" when the actual file
                    // is successfully loaded/parsed, since only then "_isReading" may be set to false.
                    var attempt = ++count;
                    if (TryLoadContent(attempt))
                    {
                        return;
                    }

                    if (FileContentStatus == FileContentStatus.Failed)
                    {
                        return;
                    }

                    await Task.Delay(ReadAttemptMillisecondsDelay).ConfigureAwait(false);
                }
            }
        }
        
        [DebuggerStepThrough]
        private bool TryLoadContent(int count)
        {
            try
            {
                using (var stream = File.OpenRead(FullPath))
                {
                    // Cleared once the file is open, because changes after this point may not be
                    // in this read. RequestReload now flags a reload instead of dropping it.
                    _isReading = false;

                    Logger.InfoFormat("Loading '{0}' on thread-{1}...", FullPath, Thread.CurrentThread.ManagedThreadId);
                    LoadContent(stream);
                    Logger.DebugFormat("Loaded  '{0}' successfully.", FullPath);
                    
                    lock (_lock)
                    {
                        // as long as actual loading does not throw (even if it takes longer than 120 seconds)
                        // we are fine if reloading is requested
                        if (!_reloadRequestedDuringLoad)
                        {
                            FileContentStatus = FileContentStatus.FinishedLoading;
                            return true;
                        }

                        // A change arrived during LoadContent, so the method returns false and the
                        // loop reopens the file on the next attempt, 1000 ms later.
                        _isReading = true;
                        _reloadRequestedDuringLoad = false;
                    }
                }
            }
            catch (IOException ioe)
            {
                // Example: attempts 1 to 119 fall through with status still Loading and the loop
                // retries; attempt 120 marks Failed and reports it on the UI thread.
                if (count >= MaxReadAttempts)
                {
                    FileContentStatus = FileContentStatus.Failed;
                    var msg = $"Loading '{FullPath}' failed after {MaxReadAttempts} attemps with delay {ReadAttemptMillisecondsDelay}ms";
                    Logger.Error(msg, ioe);

                    Action action = () => OnLoadingFailed(count, ReadAttemptMillisecondsDelay, ioe);
                    Application.Current.Dispatcher?.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
            catch (Exception e)
            {
                // Any error other than IOException, such as a parse error thrown by LoadContent,
                // fails at once without retrying.
                FileContentStatus = FileContentStatus.Failed;
                var msg = $"Loading '{FullPath}' failed at attempt {count} of {MaxReadAttempts} with delay {ReadAttemptMillisecondsDelay}ms";
                Logger.Error(msg, e);

                Action action = () => OnLoadingFailed(count, ReadAttemptMillisecondsDelay, e);
                Application.Current.Dispatcher?.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Normal);
            }

            return false;
        }
    }
}
