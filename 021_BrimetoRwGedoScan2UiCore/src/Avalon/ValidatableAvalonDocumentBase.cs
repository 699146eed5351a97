/*
 * Base for dockable document panels whose view model also validates. It holds the docking state
 * (title, close and float permissions, selection, activation and visibility) as properties that
 * raise PropertyChanged only when the value really changes. IsVisible is the exception: its
 * notification and the OnVisibleChanged hook are held back until AvalonLayout reports that the
 * layout is loaded. The close command is created on first use, and in this class closing does
 * nothing, so derived panels decide what closing means. Derived classes call GetLocalizedTitle
 * with their own resource keys to get titles.
 */
using System.Globalization;
using System.Windows;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Avalon
{
    public abstract class ValidatableAvalonDocumentBase<TViewModel> : ValidatableViewModelBase<TViewModel>, IAvalonDocument
        where TViewModel : ViewModelBase
    {
        private bool _canClose = true;

        private bool _canFloat = true;

        private bool _isActive;

        private bool _isSelected;

        private bool _isVisible;

        private DelegateCommand _closeCommand;

        private string _title;

        protected ValidatableAvalonDocumentBase(string contentId)
        {
            ContentId = contentId;
        }

        /// <summary>
        /// Looks the key up for the current UI culture with no target object. When no entry is
        /// found, the text becomes "Missing Key: " plus the key, for example "Missing Key:
        /// Profile/Header", so a missing resource shows up in the tab instead of an empty title.
        /// </summary>
        protected string GetLocalizedTitle(string key)
        {
            object localizedObject = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.GetLocalizedObject(
                key,
                (DependencyObject)null,
                CultureInfo.CurrentUICulture);

            return localizedObject != null ? localizedObject.ToString() : $"Missing Key: {key}";
        }

        /// <summary>
        /// Hook for derived panels that runs after IsVisible changes, but only once the layout is
        /// loaded; it is empty here.
        /// </summary>
        protected virtual void OnVisibleChanged(bool visible)
        {
        }


        /// <summary>
        /// ContentId is a uid of document.
        /// </summary>
        public string ContentId { get; }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public bool CanClose
        {
            get { return _canClose; }
            set
            {
                if (_canClose != value)
                {
                    _canClose = value;
                    OnPropertyChanged("CanClose");
                }
            }
        }

        public bool CanFloat
        {
            get { return _canFloat; }
            set
            {
                if (_canFloat != value)
                {
                    _canFloat = value;
                    OnPropertyChanged("CanFloat");
                }
            }
        }

        public bool IsSelected
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsActive
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _isActive;
            }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        public bool IsVisible
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _isVisible;
            }
            set
            {
                // The field is stored even before the layout is loaded, but the notification and
                // the hook are skipped then. If the same value is set again later, this check
                // returns and raises nothing, so a change made before load is never announced.
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                if (!AvalonLayout.IsLoaded)
                {
                    return;
                }

                OnPropertyChanged("IsVisible");
                OnVisibleChanged(value);
            }
        }

        public DelegateCommand CloseCommand => _closeCommand
                                               ?? (_closeCommand = new DelegateCommand(CloseExecute, CloseCanExecute));

        protected virtual bool CloseCanExecute(object parameter)
        {
            return CanClose;
        }

        /// <summary>
        /// Empty by default, so running CloseCommand on a plain document changes no state.
        /// </summary>
        protected virtual void CloseExecute(object parameter)
        {
        }
    }
}
