/*
 * Base view model for a docked document pane. It holds a fixed content id, a bindable title, and
 * close/float, selection, activation and visibility flags, each of which raises PropertyChanged
 * only on a real change. Visibility notifications, and the selection changes that follow them, are
 * held back until AvalonLayout reports that loading has completed. Subclasses supply the close
 * behaviour by overriding CloseExecute and CloseCanExecute.
 */
using System.Globalization;
using System.Windows;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using WPFLocalizeExtension.Engine;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Avalon
{
    public class AvalonDocumentBase : ViewModelBase, IAvalonDocument
    {
        private string? _title;
        private bool _isSelected;
        private bool _isActive;
        private bool _isVisible;
        private DelegateCommand? _closeCommand;

        // By default, this window can be closed and floated
        private bool _canClose = true;
        private bool _canFloat = true;

        protected AvalonDocumentBase(string contentId)
        {
            ContentId = contentId;
        }

        /// <summary>
        /// Looks the key up for the current UI culture. A missing entry returns the visible text
        /// "Missing Key: " followed by the key rather than null.
        /// </summary>
        protected static string GetLocalizedTitle(string key)
        {
            var localized = LocalizeDictionary.Instance.GetLocalizedObject(key, null!, CultureInfo.CurrentUICulture);
            if (localized != null)
            {
                return localized.ToString()!;
            }

            return "Missing Key: " + key;
        }

        public string ContentId { get; }

        public string? Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public bool CanClose
        {
            get => _canClose;
            set
            {
                if (_canClose != value)
                {
                    _canClose = value;
                    OnPropertyChanged(nameof(CanClose));
                }
            }
        }

        public bool CanFloat
        {
            get => _canFloat;
            set
            {
                if (_canFloat != value)
                {
                    _canFloat = value;
                    OnPropertyChanged(nameof(CanFloat));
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

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                // Before the layout has loaded, the new value is stored silently, with no
                // PropertyChanged and no OnVisibleChanged. Bound views only see it after a later
                // change.
                if (AvalonLayout.IsLoaded)
                {
                    OnPropertyChanged(nameof(IsVisible));
                    OnVisibleChanged(value);
                }
            }
        }

        /// <summary>
        /// Becoming visible selects a pane that is neither selected nor active. Becoming hidden
        /// clears both flags only when both were set, so a pane that is selected but inactive stays
        /// selected.
        /// </summary>
        protected virtual void OnVisibleChanged(bool visible)
        {
            // going visible
            if (visible && !IsSelected && !IsActive)
            {
                IsSelected = true;
            }

            if (!visible && IsSelected && IsActive)
            {
                IsSelected = false;
                IsActive = false;
            }
        }

        /// <summary>
        /// Created lazily on first access and then reused. Whether it can execute follows
        /// CloseCanExecute, which by default is CanClose.
        /// </summary>
        public DelegateCommand CloseCommand => _closeCommand ??= new DelegateCommand(CloseExecute, CloseCanExecute, nameof(CloseCommand));

        protected virtual bool CloseCanExecute(object parameter)
        {
            return CanClose;
        }

        /// <summary>
        /// Does nothing here; subclasses override it to close the pane.
        /// </summary>
        protected virtual void CloseExecute(object parameter)
        {
        }
    }
}
