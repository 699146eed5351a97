/*
 * Calls the view model's OnLoaded once the view is both loaded and bound to a
 * PreprocessingSettingsViewModel, whichever of the two comes last.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing
{
    /// <summary>
    /// Interaction logic for PreprocessingSettingsView.xaml
    /// </summary>
    public partial class PreprocessingSettingsView
    {
        /// <summary>
        /// Set when Loaded fired before a suitable DataContext existed; it is never cleared, so
        /// every later switch to such a view model calls OnLoaded again.
        /// </summary>
        private bool _isLoadedWithoutDataContext;

        /// <summary> Constructs the PreprocessingSettingsView. </summary>
        public PreprocessingSettingsView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (DataContext is PreprocessingSettingsViewModel vm)
            {
                // Unsubscribing keeps repeated Loaded events from calling OnLoaded twice.
                Loaded -= OnLoaded;
                vm.OnLoaded(sender);
            }
            else
            {
                _isLoadedWithoutDataContext = true;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!_isLoadedWithoutDataContext) return;
            if (DataContext is PreprocessingSettingsViewModel vm)
            {
                Loaded -= OnLoaded;
                vm.OnLoaded(sender);
            }
        }
    }
}
