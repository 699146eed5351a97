/*
 * Writes the tool's collision results to a CSV file the user chooses. The CSV separator and number
 * format come from application settings, and distances use the current unit system. Header lines
 * describe the active analysis, the primary track and the reference track's profiles. Every
 * property reads live from the tool, so the file reflects the selections at the moment of export.
 * `CanExecute` depends only on a license check, so export is not blocked when the result list is
 * empty.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool.Commands;

using System.Collections.Generic;
using System.IO;
using System.Text;
using Rw.Core.ClearanceProfiles.Dynamic.Composition;
using GedoScan2.IO.CollisionTesting;
using Ui.Core.Windows;
using Rw.IO.ClearanceProfiles.Dynamic.Composition;
using Ui.Core;
using Ui.Core.DataTree;
using Ui.Core.License;
using Wpf.Core;
using Wpf.Core.Commands;
using Wpf.Core.Localization;

/// <summary>
/// Exports the train collision results to a CSV file
/// </summary>
internal class ExportTrainCollisionsToCsvCommand : CommandBase
{
    private readonly TrainCollisionTestTool _tool;

    public ExportTrainCollisionsToCsvCommand(TrainCollisionTestTool tool)
    {
        _tool = tool;
    }

    private string? AnalysisName =>
        _tool.ActiveAnalysis?.Header;

    private Rw.Core.Track.BSplineTrack? Track =>
        _tool.ActiveAnalysis.LinkedTracks.FirstOrDefault(f => f.IsPrimaryTrack)?.Track;

    private string? TrackName =>
        _tool.ActiveAnalysis.LinkedTracks.FirstOrDefault(f => f.IsPrimaryTrack)?.Name;

    private Rw.Core.ClearanceProfiles.IClearanceProfile? FirstProfile =>
        _tool.ReferenceTrackClearanceSelection.SelectedClearanceProfile;

    private Rw.Core.ClearanceProfiles.Dynamic.IDynamicClearanceProfile? FirstDynamicProfile =>
        _tool.ReferenceTrackClearanceSelection.SelectedDynamicClearanceProfile;

    private Rw.Core.ClearanceProfiles.IClearanceProfile? SecondProfile =>
        _tool.ComparedTrackClearanceSelection.SelectedClearanceProfile;

    private Rw.Core.ClearanceProfiles.Dynamic.IDynamicClearanceProfile? SecondDynamicProfile =>
        _tool.ComparedTrackClearanceSelection.SelectedDynamicClearanceProfile;

    private IList<GedoScan2.Core.TrainCollisionTest.TrainCollisionTestResultItem> Results =>
        _tool.TrainCollisions;

    public override bool CanExecute(object parameter) => AppArmor.Check(202u);

    protected override void DoExecute(object parameter)
    {
        // A cancelled dialog ends the export before any settings are read or any file is created.
        if (!ExportDialog.ExportFile("Comma Separated Files|*.csv", out var path))
            return;

        // The writer takes the separator as a single char. A separator setting of any other length
        // fails here, with the setting itself as the exception message.
        var (separator, numberFormat) = AppSettings.Default.GetCsvExportSettings();
        if (separator.Length != 1)
            throw new InvalidOperationException(separator);

        var distanceUnitSystem = UnitsManager.DistanceUnitSystem;
        var style = UnitsManager.GetAsciiExportStyle(distanceUnitSystem);
        var globalStationFormat = WpfCoreSettings.Default.GlobalStationFormat;
        // `AutoFlush` is off so rows are buffered. The explicit `Flush` after the loop pushes them
        // out, and disposal at the end of the method closes the file.
        using var writer = new TrainCollisionTestResultsCsvWriter(
            path, style, separator[0], numberFormat, globalStationFormat) { AutoFlush = false };
        writer.WriteHeaders(distanceUnitSystem, GetExtraHeaders());
        foreach (var collisionTestResult in Results)
            writer.WriteCsvItem(collisionTestResult);
        writer.Flush();
    }

    /// <summary>
    /// This is a lazy iterator, so the selections are read only when `WriteHeaders` enumerates it.
    /// It always yields the analysis, track and profile entries, plus at most one entry for a
    /// dynamic profile.
    /// </summary>
    private IEnumerable<string?> GetExtraHeaders()
    {
        yield return "Analysis=" + AnalysisName;
        yield return "Track=" + TrackName;
        yield return "Profile=" + FirstProfile?.Name;
        static string ProcessComposition(WagonCompositionClearanceProfile compositionProfile)
        {
            var stringBuilder = new StringBuilder("WagonComposition=");
            // Setting `NewLine` to two spaces makes the serializer's multi-line output fit on one
            // line, so the whole composition stays one header entry.
            using (var writer = new StringWriter(stringBuilder) { NewLine = "  " })
            {
                var serializer = new WagonCompositionSerializer();
                serializer.Write(compositionProfile.Composition, writer);
            }
            return stringBuilder.ToString();
        }

        if (FirstDynamicProfile is WagonCompositionClearanceProfile compositionProfile)
        {
            yield return ProcessComposition(compositionProfile);
        }
        else if (FirstDynamicProfile != null)
        {
            // A blank or whitespace-only file name falls back to the profile's display name.
            yield return "DynamicProfile=" + (!string.IsNullOrWhiteSpace(FirstDynamicProfile.Filename)
                ? FirstDynamicProfile.Filename
                : FirstDynamicProfile.Name);
        }
    }
}
