/*
 * Holds the state of the merge review dialog: the proposed merged name, the plot that computes the
 * merged track for a strategy, the persisted remove-originals choice and a PDF export of the plot.
 * The selected track, strategy and merge info are all read back from MergePlot, so they reflect
 * the last UpdateAsync the dialog ran. The name is seeded from the master and slave IDs and
 * checked by TrackMergeVerificationValidator.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using FluentValidation;
using log4net;
using OxyPlot.SkiaSharp;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Merge;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.OxyPlotExtensions.WPF.Plots;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TrackMergeVerification;

public class TrackMergeVerificationViewModel : ValidatableViewModelBase<TrackMergeVerificationViewModel>
{
    private static readonly ILog Logger = LogManager.GetLogger("TrackMergeVerificationViewModel");
    private readonly TrackMerge _trackMerge;

    public TrackMergeVerificationViewModel(TrackMerge trackMerge)
    {
        _trackMerge = trackMerge;
        ArgumentNullException.ThrowIfNull(trackMerge);
        MergePlot = new TrackMergePlot(trackMerge);
        TrackName = MergeTrackNames(trackMerge.Master.Id, trackMerge.Slave.Id);
    }

    public TrackMergePlot MergePlot { get; }

    /// <summary>
    /// A new array is returned on every read; the dialog's combo box lists these three entries.
    /// </summary>
    public static TrackMergeStrategy[] AvailableStrategies => [TrackMergeStrategy.DistanceDirect, TrackMergeStrategy.DistanceInvert, TrackMergeStrategy.DistanceMix];

    public TrackMergeStrategy SelectedStrategy => MergePlot.MergeStrategy;

    public BSplineTrack? SelectedMergedTrack => MergePlot.MergedTrack;

    /// <summary>
    /// Computed on every read from the current plot state, so the track passed in is null until a
    /// plot update has produced one.
    /// </summary>
    public ITrackInfo? SelectedMergeInfo => _trackMerge.GetMergeInfo(SelectedMergedTrack, SelectedStrategy);

    private string? _trackName;

    public string? TrackName
    {
        get => _trackName;
        set
        {
            if (_trackName == value)
            {
                return;
            }

            _trackName = value;
            OnPropertyChanged(nameof(TrackName));
        }
    }

    /// <summary>
    /// Only for persistence of the user setting, no further logic
    /// </summary>
    public bool RemoveOriginalTracks
    {
        // Reads and writes AppSettings.Default directly, so the checkbox opens with the last
        // choice made.
        get => AppSettings.Default.TrackMergeRemoveOriginalTracks;
        set
        {
            if (AppSettings.Default.TrackMergeRemoveOriginalTracks == value)
            {
                return;
            }

            AppSettings.Default.TrackMergeRemoveOriginalTracks = value;
            OnPropertyChanged(nameof(RemoveOriginalTracks));
        }
    }

    private CommandBase? _pdfReportCommand;

    /// <summary>
    /// Created lazily once. CanExecute follows HasErrors, and the PDF button passes the dialog
    /// window as the parameter.
    /// </summary>
    public CommandBase PdfReportCommand => _pdfReportCommand ??= new DelegateCommand(PdfReportExecute, PdfReportCanExecute, nameof(PdfReportCommand)).ListenOnValidationErrors(this);

    private bool PdfReportCanExecute(object? parameter)
    {
        return !HasErrors;
    }

    private void PdfReportExecute(object? parameter)
    {
        var window = (Window)parameter!;

        var filename = TrackName + ".pdf";
        var initialDir = GedoScan2Project.Current?.ExportCurrentDirectory;
        if (!Dialogs.SaveFile("PDF File|*.pdf", filename, initialDir, out var selectedFilename, window))
        {
            return;
        }

        // The replacement also changes the axis titles of the plot shown in the dialog, not only
        // those in the exported file.
        foreach (var a in MergePlot.PlotModel.Axes)
        {
            a.Title = a.Title.Replace('±', ' ').Replace('∆', ' ');
        }

        // Width 842 exceeds height 595, which gives a landscape page; File.Create overwrites an
        // existing file of that name.
        var exporter = new PdfExporter { Height = 595, Width = 842 };
        using (var stream = File.Create(selectedFilename))
        {
            exporter.Export(MergePlot.PlotModel, stream);
        }

        try
        {
            // Opens the PDF with the shell's associated program; a failure is only logged, because
            // the file has already been written.
            Process.Start(new ProcessStartInfo(selectedFilename) { UseShellExecute = true });
        }
        catch (Exception e)
        {
            Logger.Error("Failed to open PDF file", e);
        }
    }

    protected override IValidator<TrackMergeVerificationViewModel> Validator()
    {
        return new TrackMergeVerificationValidator();
    }

    /// <summary>
    /// Merges two track names, e.g. "abc-0163-0569" with
    /// "abc-0163-0554" into "abc-0163-0569+54".
    /// </summary>
    /// <param name="name1">first track name</param>
    /// <param name="name2">second track name</param>
    private static string MergeTrackNames(string name1, string name2)
    {
        var mergedName = new StringBuilder(name1);
        mergedName.Append('+');

        // i ends at the length of the common prefix, and everything in name2 after it is appended.
        // For example, "x" and "y" give "x+y", equal names "a" and "a" give "a+", and "abc1" and
        // "abc" give "abc1+".
        var i = 0;
        while (i < name1.Length && i < name2.Length && name1[i] == name2[i]) i++;

        for (; i < name2.Length; i++)
        {
            mergedName.Append(name2[i]);
        }

        return mergedName.ToString();
    }
}
