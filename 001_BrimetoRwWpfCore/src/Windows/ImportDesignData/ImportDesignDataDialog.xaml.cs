/*
 * Code-behind for a modal dialog that collects design track files through an
 * ImportDesignDataViewModel held in DataContext. On load it lets the view model initialise itself.
 * If no horizontal alignment file is set afterwards, it closes with a false result. OK closes with
 * true only after validation passes, and a bool wrapper controls whether the cant offset fields
 * are shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportDesignData
{
    /// <summary>
    /// Interaction logic for ImportDesignDataDialog.xaml
    /// </summary>
    public partial class ImportDesignDataDialog
    {
        public static readonly DependencyProperty CantOffsetVisibilityProperty =
            DependencyProperty.Register("CantOffsetVisibility", typeof(Visibility), typeof(ImportDesignDataDialog),
                                        new PropertyMetadata(Visibility.Collapsed));

        public ImportDesignDataDialog()
        {
            InitializeComponent();
            // Instance points to the most recently constructed dialog.
            Instance = this;
        }

        public ImportDesignDataDialog(Window owner) : this()
        {
            Owner = owner;
        }

        ~ImportDesignDataDialog()
        {
            if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
        }

        public static ImportDesignDataDialog Instance { get; private set; }

        public ImportDesignDataViewModel ViewModel => DataContext as ImportDesignDataViewModel;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // ValidateAll must run first so that HasErrors reflects the current inputs; while
            // errors remain, the dialog stays open.
            ViewModel.ValidateAll();

            if (ViewModel.HasErrors)
            {
                return;
            }

            // Setting DialogResult closes a dialog opened with ShowDialog and hands true back to
            // the caller.
            DialogResult = true;
        }

        private void ImportDesignDataDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is ImportDesignDataViewModel vm))
            {
                return;
            }
            vm.OnLoaded(sender);
            // If the view model still has no horizontal alignment file after OnLoaded, the dialog
            // closes at once with false.
            if (String.IsNullOrWhiteSpace(vm.HorizontalAlignmentFile))
            {
                DialogResult = false;
            }
        }

        public Visibility CantOffsetVisibility
        {
            get => (Visibility)GetValue(CantOffsetVisibilityProperty);
            set => SetValue(CantOffsetVisibilityProperty, value);
        }

        /// <summary>
        /// Reads true only for Visible, so Hidden also reports false; assigning false collapses the
        /// fields rather than hiding them.
        /// </summary>
        public bool ShowCantOffsets
        {
            get => CantOffsetVisibility == Visibility.Visible;
            set => CantOffsetVisibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
