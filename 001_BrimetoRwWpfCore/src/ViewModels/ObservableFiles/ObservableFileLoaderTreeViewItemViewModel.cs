/*
 * Adapts a background-loading file view model for a WPF tree view by adding header, selection,
 * expansion and visibility state, each raising change notifications. The header is the file name
 * without extension, set at construction and on every rename. Ordering and equality replace the
 * base class's path-based identity. Items compare first by runtime type and then by header, so two
 * files of the same type with the same name in different folders are equal.
 */
using System;
using System.IO;
using System.Windows;

namespace Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles
{
    public abstract class ObservableFileLoaderTreeViewItemViewModel : 
        ObservableFileLoaderBase, ITreeViewItemViewModel
    {
        private string _header;
        private bool _isSelected;
        private bool _isExpanded;
        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _visibility;
        /// <summary>
        /// Items start selectable. Setting this to false also clears IsSelected.
        /// </summary>
        private bool _canBeSelected = true;

        protected ObservableFileLoaderTreeViewItemViewModel(string fileName, string fullPath) : base(fileName, fullPath)
        {
            // GetFileNameWithoutExtension drops both the folder and the extension, so a path
            // ending in scan.ply gives the header "scan".
            UpdateHeaderFromFilename(fullPath);
        }

        public string Header
        {
            get => _header;
            set
            {
                if (_header != value)
                {
                    _header = value;
                    OnPropertyChanged(nameof(Header));
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool CanBeSelected
        {
            get => _canBeSelected;
            protected set
            {
                if (_canBeSelected != value)
                {
                    _canBeSelected = value;
                    OnPropertyChanged(nameof(CanBeSelected));

                    // don't allow selected if cannot be selected
                    if (!value)
                    {
                        IsSelected = false;
                    }
                }
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    OnPropertyChanged(nameof(Visibility));
                }
            }
        }

        public override void OnRename(string newFileName, string newFullPath)
        {
            base.OnRename(newFileName, newFullPath);
            UpdateHeaderFromFilename(newFullPath);
        }

        private void UpdateHeaderFromFilename(string fullPath)
        {
            Header = Path.GetFileNameWithoutExtension(fullPath);
        }
        
        public int CompareTo(ITreeViewItemViewModel other)
        {
            if (other == null)
            {
                return 1;
            }

            var type1 = GetType();
            var type2 = other.GetType();

            // Items of the same type sort by header in the current culture. Items of different
            // types sort by the ordinal order of their full type names, which groups items by
            // type.
            if (type1 == type2)
            {
                return string.Compare(Header, other.Header, StringComparison.CurrentCulture);
            }

            return string.CompareOrdinal(type1.ToString(), type2.ToString());
        }

        public bool Equals(ITreeViewItemViewModel other)
        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            // Uses current-culture comparison to match CompareTo. GetHashCode also uses the
            // header, so equal items hash alike.
            return string.Equals(Header, other.Header, StringComparison.CurrentCulture);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ITreeViewItemViewModel);
        }

        public override int GetHashCode()
        {
            return StringComparer.CurrentCulture.GetHashCode(Header);
        }

        public override string ToString()
        {
            // Example: an expanded, unselected item with header scan shows as "TypeName: +[ ]
            // scan".
            return $"{GetType().Name}: {(IsExpanded ? "+" : "-")}{(IsSelected ? "[x]" : "[ ]")} {Header}";
        }
    }
}
