/*
 * Validating counterpart of AvalonToolBase. It adds a hide flag, a toolbar flag and a hide command
 * created on first use to ValidatableAvalonDocumentBase, and reads its title from the
 * "<contentId>/Header" resource for the current UI culture. Hiding and closing both only set
 * IsVisible to false, so the panel stays alive, and CanHide enables both of them.
 */
using System.Globalization;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Avalon
{
    public abstract class ValidatableAvalonToolBase<TViewModel> : ValidatableAvalonDocumentBase<TViewModel>, IAvalonTool, ICultureAware
        where TViewModel : ViewModelBase
    {
        private bool _canHide;

        private DelegateCommand _hideCommand;

        private bool _showInToolBar = true;

        /// <summary>
        /// The _canHide field starts false, so setting CanHide to true here raises its change
        /// notification once. The title is set before the instance is registered for culture
        /// changes.
        /// </summary>
        protected ValidatableAvalonToolBase(string contentId)
            : base(contentId)
        {
            CanClose = true;
            CanHide = true;
            Title = GetLocalizedTitle(contentId + "/Header");
            WeakLocalizationReferences.Register(this);
        }

        public bool CanHide
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _canHide;
            }
            set
            {
                if (_canHide != value)
                {
                    _canHide = value;
                    OnPropertyChanged("CanHide");
                }
            }
        }

        public bool ShowInToolBar
        {
            get { return _showInToolBar; }
            set
            {
                if (value == _showInToolBar) return;
                _showInToolBar = value;
                OnPropertyChanged("ShowInToolBar");
            }
        }

        /// <summary>
        /// Unlike in AvalonToolBase, this method is not virtual, so derived tools cannot extend the
        /// culture refresh by overriding it.
        /// </summary>
        public void OnCultureChanged(CultureInfo newCulture)
        {
            Title = GetLocalizedTitle(ContentId + "/Header");
        }

        /// <summary>
        /// The command is built on first access and reused afterwards.
        /// </summary>
        public DelegateCommand HideCommand => _hideCommand
                                              ?? (_hideCommand = new DelegateCommand(HideExecute, HideCanExecute));

        protected virtual bool HideCanExecute(object parameter)
        {
            return CanHide;
        }

        protected virtual void HideExecute(object parameter)
        {
            IsVisible = false;
        }

        /// <summary>
        /// Close follows CanHide, not CanClose.
        /// </summary>
        protected override bool CloseCanExecute(object parameter)
        {
            return CanHide;
        }

        protected override void CloseExecute(object parameter)
        {
            IsVisible = false;
        }
    }
}
