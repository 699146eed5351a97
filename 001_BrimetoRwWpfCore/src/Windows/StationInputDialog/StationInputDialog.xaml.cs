/*
 * Asks for a station on a given track and returns it through Value. The track-taking constructors
 * chain to the parameterless one, which builds the layout and sets the main window as owner, and
 * then put a StationInputViewModel in DataContext. OK sets DialogResult only when neither the view
 * model nor the station box reports errors.
 */
using System;
using System.Windows;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.Wpf.Core.Windows.StationInputDialog
{ 
    public sealed partial class StationInputDialog
    {
        public StationInputDialog(BSplineTrack track, Station initialValue)
            : this()
        {
			var title = Localization.Localizer.Get("StationInputDialog/Title");
			var message = Localization.Localizer.Get("StationInputDialog/Message");
            DataContext = new StationInputViewModel(title, message, track, initialValue);
        }
        
        public StationInputDialog(BSplineTrack track, Station initialValue, string title, string message)
            : this()
        {
            DataContext = new StationInputViewModel(title, message, track, initialValue);
        }

        public StationInputDialog()
        {
            InitializeComponent();
            Owner = Application.Current?.MainWindow;
        }
        
        public Station Value
        {
            // Throws when DataContext holds no StationInputViewModel, as after the parameterless
            // constructor.
            get => (DataContext as StationInputViewModel)?.Value ?? throw new InvalidOperationException();
        }

        private void OnContentRendered(object? sender, EventArgs e)
        {
            GlobalStationTextBox.FocusAndSelectAll();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is StationInputViewModel { HasErrors: true })
                return;

            if (GlobalStationTextBox.HasErrors)
                return;
            
            DialogResult = true;
        }
    }
}
