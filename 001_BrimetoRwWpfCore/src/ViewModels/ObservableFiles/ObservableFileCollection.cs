/*
 * Keeps an observable list of file view models in step with one directory, building each item
 * through a caller-supplied factory that receives the file name and full path. The constructor
 * only configures a FileSystemWatcher. SyncWithExistingFilesAndStartWatching must be called next:
 * it turns on events and then seeds the list from the files already present. Watcher events arrive
 * on pool threads and are posted to the WPF dispatcher, so every change to the collection runs on
 * the UI thread. Items are matched by exact full path. Dispose stops watching and disposes every
 * item it removes.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using log4net;

namespace Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles
{
    public class ObservableFileCollection<TObservableFile> : ObservableCollection<TObservableFile>, IDisposable
        where TObservableFile : class, IObservableFile
    {
        private static readonly ILog Logger = LogManager.GetLogger($"ObservableFileCollection<{typeof(TObservableFile).Name}>");
        /// <summary>
        /// Called with (fileName, fullPath) for each new path and must not return null.
        /// </summary>
        private readonly Func<string, string, TObservableFile> _factory;
        /// <summary>
        /// Dispose sets this to null, and a null value marks the collection as already disposed.
        /// </summary>
        private FileSystemWatcher _watcher;

        public ObservableFileCollection(string path, string filter, Func<string /*fileName*/, string /*fullPath*/, TObservableFile> factory)
        {
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(path);
            }

            _factory = factory;

            // A null filter uses the watcher's default filter, which matches all files.
            _watcher = filter != null
                ? new FileSystemWatcher(path, filter)
                : new FileSystemWatcher(path);

            //This is used to find out which events to get the notification for.
            _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite;

            //This method is invoked when the file has been created within the directory defined 
            //with the help of the FileSystemWatcher class.
            _watcher.Created += OnFileCreated;

            //This method is invoked when the file has been deleted.
            _watcher.Deleted += OnFileDeleted;

            //This method is invoked when the file has been changed.                
            _watcher.Changed += OnFileChanged;

            //This method is invoked when the file has been renamed.
            _watcher.Renamed += OnFileRenamed;
        }

        public string Path => _watcher.Path;
        public string Filter => _watcher.Filter;

        public void SyncWithExistingFilesAndStartWatching()
        {
            Logger.DebugFormat("Synchronizing with files {0} in directory {1}", Filter ?? "*", Path);

            var dInfo = new DirectoryInfo(Path);
            var files = Filter != null ? dInfo.EnumerateFiles(Filter) : dInfo.EnumerateFiles();

            Logger.Debug("Enable file system monitoring...");
            // Events are enabled before seeding, so a file created during enumeration is still
            // reported; the duplicate check in AddObservableFile absorbs any overlap.
            _watcher.EnableRaisingEvents = true;

            foreach (var file in files)
            {
                // Existing files go through the same add path as a real Created event, so
                // duplicate checks and factory arguments are identical.
                var eventArgs = new FileSystemEventArgs(WatcherChangeTypes.Created, file.DirectoryName ?? string.Empty, file.Name);
                AddObservableFile(eventArgs);
            }
        }

        private void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            Action action = () => { AddObservableFile(e); };
            // BeginInvoke returns at once, so the watcher thread never blocks. Send is the highest
            // dispatcher priority, so these changes run ahead of other queued UI work.
            Application.Current.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Send);
        }

        private void OnFileDeleted(object sender, FileSystemEventArgs e)
        {
            Action action = () => { RemoveObservableFile(e); };
            Application.Current.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Send);
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            Action action = () => { UpdateObservableFile(e); };
            Application.Current.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Send);
        }

        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            Action action = () => { RenameObservableFile(e); };
            Application.Current.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Send);
        }

        private void AddObservableFile(FileSystemEventArgs e)
        {
            // A path already in the list is ignored, so overlapping seeding and Created events
            // never produce duplicates.
            var file = this.FirstOrDefault(f => f.FullPath == e.FullPath);
            if (file != null)
            {
                return;
            }

            Logger.DebugFormat("Adding {0}", e.FullPath);
            file = _factory(e.Name, e.FullPath);
            if (file == null)
            {
                throw new InvalidOperationException($"{nameof(TObservableFile)} factory returned null");
            }

            Add(file);
        }

        private void RemoveObservableFile(FileSystemEventArgs e)
        {
            var file = this.FirstOrDefault(f => f.FullPath == e.FullPath);
            if (file != null)
            {
                Logger.DebugFormat("Removing {0}", e.FullPath);
                Remove(file);
                file.Dispose();
            }
        }

        private void UpdateObservableFile(FileSystemEventArgs e)
        {
            var file = this.FirstOrDefault(f => f.FullPath == e.FullPath);
            // A Changed event for a path not in the list, such as a file missed before watching
            // began, adds the file instead; a subdirectory whose last write time changed is not a
            // file and is skipped.
            if (file == null)
            {
                if (!Directory.Exists(e.FullPath))
                {
                    AddObservableFile(e);
                }

                return;
            }

            Logger.DebugFormat("Updating {0}", e.FullPath);
            file.OnUpdate();
        }

        private void RenameObservableFile(RenamedEventArgs e)
        {
            // The file is looked up by its old path. If that path was not tracked, for example a
            // rename from a.tmp to a.txt under a "*.txt" filter, the file is added under its new
            // name.
            var file = this.FirstOrDefault(f => f.FullPath == e.OldFullPath);
            if (file == null)
            {
                AddObservableFile(e);
                return;
            }

            Logger.DebugFormat("Renaming {0}", e.FullPath);
            file.OnRename(e.Name, e.FullPath);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ObservableFileCollection()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Taking a local copy and nulling the field makes any second Dispose call return
            // early.
            var watcher = _watcher;
            if (watcher == null)
            {
                return;
            }

            Logger.DebugFormat("Disposing, disable monitoring in {0}", watcher.Path);
            _watcher = null;
            watcher.EnableRaisingEvents = false;

            // From the finalizer, only events are switched off. The watcher and the items are
            // disposed only on an explicit Dispose.
            if (disposing)
            {
                watcher.Dispose();

                // The items are copied out before Clear, so each one is disposed after the
                // collection no longer holds it.
                var all = this.ToArray();
                Clear();

                foreach (var o in all)
                {
                    o?.Dispose();
                }
            }
        }
    }
}
