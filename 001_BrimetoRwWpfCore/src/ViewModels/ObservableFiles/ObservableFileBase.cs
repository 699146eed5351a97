/*
 * Base view model for one file on disk that holds its name and full path and raises change
 * notifications when either one changes. The owning collection calls OnUpdate when the file's
 * content changes and OnRename when the file moves. Both are virtual, so derived classes can add
 * loading or header logic. Equality and hashing depend only on FullPath, so two instances for the
 * same path are equal even if their FileName values differ.
 */
using System;

namespace Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles
{
    public class ObservableFileBase : ViewModelBase, IObservableFile, IEquatable<ObservableFileBase>
    {
        private string _fileName;
        private string _fullPath;

        public ObservableFileBase(string fileName, string fullPath)
        {
            FileName = fileName;
            FullPath = fullPath;
        }

        public string FullPath
        {
            get => _fullPath;
            private set
            {
                if (_fullPath != value)
                {
                    _fullPath = value;
                    OnPropertyChanged(nameof(FullPath));
                }
            }
        }

        public string FileName
        {
            get => _fileName;
            private set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    OnPropertyChanged(nameof(FileName));
                }
            }
        }

        public virtual void OnUpdate()
        {
            // do nothing
        }

        public virtual void OnRename(string newFileName, string newFullPath)
        {
            FileName = newFileName;
            FullPath = newFullPath;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Empty hook for derived classes, reached through Dispose, which always passes true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public override string ToString()
        {
            return FullPath;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ObservableFileBase);
        }

        public bool Equals(ObservableFileBase other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(FullPath, other.FullPath);
        }

        public override int GetHashCode()
        {
            // Matches Equals, which compares FullPath with ordinal string equality. A null
            // FullPath makes this call throw NullReferenceException.
            return FullPath.GetHashCode();
        }
    }
}
