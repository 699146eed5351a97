/*
 * Window code for the complete-track import dialog. Each constructor records the newest window in
 * the static Instance, so the view model can parent its file picker on it. On load the view model
 * prompts for a file, and the window closes with a false result if no name results. OK sets a true
 * result; the chosen values stay in the view model created by the XAML.
 */
using System.Windows;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportOfficeCompleteTrack;

public partial class ImportOfficeCompleteTrackDialog : Window
{
    public static Window? Instance { get; private set; }

    public ImportOfficeCompleteTrackDialog()
    {
        InitializeComponent();
        Instance = this;
    }

    public ImportOfficeCompleteTrackDialog(Window owner)
    {
        InitializeComponent();
        Instance = this;

        this.Owner = owner;
    }

    ~ImportOfficeCompleteTrackDialog()
    {
        if (ReferenceEquals(Instance, this))
        {
            Instance = null;
        }
    }

    public ImportOfficeCompleteTrackViewModel? ViewModel
        => DataContext as ImportOfficeCompleteTrackViewModel;

    void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void ImportCompleteTrackDialog_OnLoaded(object sender, RoutedEventArgs e)
    {
        var vm = ViewModel;
        if (vm != null)
        {
            vm.OnLoaded(sender);

            // We need to force close the window, otherwise the showing of this dialog will
            // open up the OpenFileDialog underneath this window. Not sure why this is occuring?
            if (string.IsNullOrWhiteSpace(vm.Filename))
            {
                this.DialogResult = false;
            }
        }
    }
}
