/*
 * Asks whether to replace an existing file and records the answer in ReplaceFileMode, which starts
 * as Cancel. Closing the window without pressing a button leaves it as Cancel. Yes, Yes to all and
 * No all set DialogResult to true, so callers must read ReplaceFileMode to tell these answers
 * apart. The Yes to all button can be collapsed.
 */
using System.Windows;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;

namespace Brimeto.Rw.Wpf.Core.Windows.ConfirmFileReplace
{
    public partial class ConfirmFileReplaceDialog
    {
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register(
            nameof(FileName), typeof(string), typeof(ConfirmFileReplaceDialog));

        /// <summary>
        /// Visible by default.
        /// </summary>
        public static readonly DependencyProperty YesToAllButtonVisibilityProperty = DependencyProperty.Register(
            nameof(YesToAllButtonVisibility), typeof(Visibility), typeof(ConfirmFileReplaceDialog), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Has no owner or file name; only the designer uses it.
        /// </summary>
        [Obsolete("Designer only")]
        public ConfirmFileReplaceDialog()
        {
            InitializeComponent();
            ReplaceFileMode = ReplaceFileMode.Cancel;
            YesToAllButtonVisibility = Visibility.Visible;
        }

        public ConfirmFileReplaceDialog(Window owner, string filename, bool yesToAllVisible = true)
        {
            InitializeComponent();
            ReplaceFileMode = ReplaceFileMode.Cancel;
            FileName = filename;
            Owner = owner;
            // Passing false collapses the Yes to all button entirely, freeing its layout space.
            YesToAllButtonVisibility = yesToAllVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only the click handlers change this value after construction.
        /// </summary>
        public ReplaceFileMode ReplaceFileMode { get; private set; }

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        public Visibility YesToAllButtonVisibility
        {
            get => (Visibility)GetValue(YesToAllButtonVisibilityProperty);
            set => SetValue(YesToAllButtonVisibilityProperty, value);
        }

        private void YesClick(object sender, RoutedEventArgs e)
        {
            ReplaceFileMode = ReplaceFileMode.Yes;
            DialogResult = true;
        }

        private void YesToAllClick(object sender, RoutedEventArgs e)
        {
            ReplaceFileMode = ReplaceFileMode.YesToAll;
            DialogResult = true;
        }

        private void NoClick(object sender, RoutedEventArgs e)
        {
            ReplaceFileMode = ReplaceFileMode.No;
            // No also gives a true DialogResult; only ReplaceFileMode separates it from Yes.
            DialogResult = true;
        }
    }
}
