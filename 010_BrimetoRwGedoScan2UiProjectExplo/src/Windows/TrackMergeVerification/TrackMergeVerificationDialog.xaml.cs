/*
 * Code-behind of the merge review dialog. It creates the view model from the merge, focuses the
 * name box, draws the first plot once the window has loaded, and replots whenever the strategy
 * combo box changes, because that combo box has no SelectedItem binding. OK is refused while the
 * view model reports validation errors. Callers read the results from the read-only properties
 * after the dialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Merge;
using Brimeto.Rw.Wpf.Core.Behaviors;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TrackMergeVerification;

public partial class TrackMergeVerificationDialog
{
    [Obsolete("Designer only")]
    public TrackMergeVerificationDialog()
    {
        InitializeComponent();
    }

    public TrackMergeVerificationDialog(TrackMerge merge)
    {
        InitializeComponent();

        Owner = Application.Current.MainWindow;
        DataContext = new TrackMergeVerificationViewModel(merge);

        TextBoxBehavior.SetSelectAllOnFocus(MergeNameTextBox, true);
        FocusManager.SetFocusedElement(this, MergeNameTextBox);

        Loaded += OnLoaded;
    }

    public string? UniqueTrackName => (DataContext as TrackMergeVerificationViewModel)?.TrackName;

    public BSplineTrack? MergedTrack => (DataContext as TrackMergeVerificationViewModel)?.SelectedMergedTrack;

    public ITrackInfo? MergeInfo => (DataContext as TrackMergeVerificationViewModel)?.SelectedMergeInfo;

    /// <summary>
    /// A missing view model yields false rather than null.
    /// </summary>
    public bool RemoveOriginalTracks => (DataContext as TrackMergeVerificationViewModel)?.RemoveOriginalTracks == true;

    /// <summary>
    /// Set only by OnComboboxSelectionChanged; before any selection it holds the enum's default
    /// value.
    /// </summary>
    public TrackMergeStrategy SelectedMergeStrategy { get; private set; }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (!(DataContext is TrackMergeVerificationViewModel vm))
        {
            return;
        }

        if (vm.MergePlot.MergedTrack != null)
        {
            // Already initiated, e.g. by the last used values
            return;
        }

        // The first plot uses whatever SelectedMergeStrategy holds at load time, which is the
        // default value unless the combo box has already raised a selection.
        await vm.MergePlot.UpdateAsync(SelectedMergeStrategy);
    }

    private async void OnComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Cleared selections and multi-item changes are ignored; only a single added item carries
        // a strategy.
        if (e.AddedItems?.Count != 1)
        {
            return;
        }

        SelectedMergeStrategy = (TrackMergeStrategy)e.AddedItems[0]!;

        if (!(DataContext is TrackMergeVerificationViewModel vm))
        {
            return;
        }

        await vm.MergePlot.UpdateAsync(SelectedMergeStrategy);
    }

    private void OkButtonClick(object sender, RoutedEventArgs e)
    {
        if (!(DataContext is TrackMergeVerificationViewModel vm))
        {
            return;
        }

        if (vm.HasErrors)
        {
            return;
        }

        DialogResult = true;
    }
}
