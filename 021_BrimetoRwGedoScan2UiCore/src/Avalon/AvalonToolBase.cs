/*
 * Dockable tool panel built on AvalonDocumentBase that adds a hide flag, a toolbar-visibility flag
 * and a hide command created on first use, and takes its title from the localized
 * "<contentId>/Header" entry. Both the hide and the close commands only set IsVisible to false, so
 * the panel is never destroyed through them, and CanHide enables both. The title is read once in
 * the constructor and read again whenever OnCultureChanged is called.
 */
using System.Globalization;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Avalon
{
    public class AvalonToolBase : AvalonDocumentBase, IAvalonTool, ICultureAware
    {
        private bool _canHide;

        private DelegateCommand _hideCommand;

        private bool _showInToolBar = true;

        /// <summary>
        /// CanClose and CanHide both start true here; for example, a contentId of "Profile" makes
        /// the title come from the key "Profile/Header".
        /// </summary>
        protected AvalonToolBase(string contentId)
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
                    base.OnPropertyChanged("CanHide");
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
                base.OnPropertyChanged("ShowInToolBar");
            }
        }

        /// <summary>
        /// The command is created on first access and then reused, so every binding sees the same
        /// instance and its CanExecute follows CanHide.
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
        /// Closing is governed by CanHide rather than CanClose, since closing a tool only hides it.
        /// </summary>
        protected override bool CloseCanExecute(object parameter)
        {
            return CanHide;
        }

        protected override void CloseExecute(object parameter)
        {
            IsVisible = false;
        }

        /// <summary>
        /// This is virtual so a derived tool can refresh more localized text; it rebuilds the title
        /// from the same key the constructor used.
        /// </summary>
        public virtual void OnCultureChanged(CultureInfo newCulture)
        {
            Title = GetLocalizedTitle(ContentId + "/Header");
        }
    }
}
