/*
 * Writes the tool's collision clusters to a CSV file the user picks, one row per cluster, after a
 * block of header lines naming the analysis, the primary track, the clearance profile and any
 * dynamic profile. The command can only run once a collision test has put clusters into
 * CollisionClusters. The separator and number format come from the application's CSV settings.
 * Units and stations follow the current unit system and the global station format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Core.CollisionTesting;
using Brimeto.Rw.GedoScan2.IO.CollisionTesting;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.IO.ClearanceProfiles.Dynamic.Composition;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting.Commands
{
  internal class ExportCollisionsToCsvCommand: CommandBase
  {
    #region Fields

    private readonly CollisionTool _tool;

    #endregion

    public ExportCollisionsToCsvCommand(CollisionTool tool)
    {
      _tool = tool;
      // Watching Count ties the command to the number of clusters, which CanExecute reads.
      ListenOn(tool.CollisionClusters, vm => vm.Count);
    }

    #region Private Properties

    private string AnalysisName => _tool.ActiveAnalysis?.Header;

    /// <summary>
    /// Track and TrackName both use the first linked track flagged as primary. Its chainage line
    /// lets the writer express positions as stations; while that track is not loaded, the track
    /// the test ran on is used.
    /// </summary>
    private BSplineTrack Track => _tool.ActiveAnalysis.LinkedTracks.FirstOrDefault(f => f.IsPrimaryTrack)?.Track ?? _tool.StationRange.Track;

    private string TrackName => _tool.ActiveAnalysis.LinkedTracks.FirstOrDefault(f => f.IsPrimaryTrack)?.Name;

    private IClearanceProfile Profile => _tool.ClearanceSelection.SelectedClearanceProfile;

    private IDynamicClearanceProfile DynamicProfile => _tool.ClearanceSelection.SelectedDynamicClearanceProfile;

    private IList<CollisionTestResultItem> Results => _tool.CollisionClusters;

    #endregion

    #region CommandBase Overrides

    /// <summary>
    /// An empty result list disables the export, whatever the license check returns.
    /// </summary>
    public override bool CanExecute(object parameter) => AppArmor.Check(202u) && Results.Count > 0;

    protected override void DoExecute(object parameter)
    {
      string filename;
      // A cancelled file dialog ends the command before any file is touched.
      if (!ExportDialog.ExportFile("Comma Separated Files|*.csv", out filename))
      {
        return;
      }

      var csvSettings = AppSettings.Default.GetCsvExportSettings();
      string separatorText = csvSettings.Item1;
      NumberFormatInfo csvNumberFormat = csvSettings.Item2;
      // The writer takes the separator as a single char. A setting that is empty or longer than
      // one character, such as ";;", stops the export before the file is created, with the
      // setting's text as the exception message.
      if (separatorText.Length != 1)
      {
        throw new InvalidOperationException(separatorText);
      }

      char csvSeparator = separatorText[0];

      DistanceUnitSystem unitStyle = UnitsManager.DistanceUnitSystem;
      // The ASCII export style of the current unit system formats the values, and the unit system
      // itself is passed on to WriteHeaders.
      UnitDisplayStyle displayStyle = UnitsManager.GetAsciiExportStyle(unitStyle);
      GlobalStationFormat stationFormat = WpfCoreSettings.Default.GlobalStationFormat;
      using (var csvWriter = new CollisionTestResultsCsvWriter(filename, Track.ChainageLine, displayStyle,
        csvSeparator, csvNumberFormat, stationFormat))
      {
        // With AutoFlush off, rows are buffered and written by the single Flush after the loop.
        // The using block still disposes the writer if a row throws.
        csvWriter.AutoFlush = false;
        csvWriter.WriteHeaders(unitStyle, GetExtraHeaders());

        // Rows follow the order in which the test added clusters to CollisionClusters.
        foreach (CollisionTestResultItem info in Results)
        {
          csvWriter.WriteCsvItem(info);
        }

        csvWriter.Flush();
      }
    }

    #endregion

    /// <summary>
    /// Yields header lines as key=value text. The dynamic part takes one of three forms: the
    /// serialized wagon composition, the dynamic profile's file name, or its name when the file
    /// name is blank. Nothing dynamic is written when no dynamic profile is selected.
    /// </summary>
    private IEnumerable<string> GetExtraHeaders()
    {
      yield return "Analysis=" + AnalysisName;
      yield return "Track=" + TrackName;
      yield return "Profile=" + Profile.Name;

      var composition = DynamicProfile as WagonCompositionClearanceProfile;
      if (composition != null)
      {
        var sb = new StringBuilder("WagonComposition=");
        using (var sw = new StringWriter(sb))
        {
          // Every line break the serializer writes through the StringWriter becomes two spaces, so
          // the whole composition stays inside one header entry.
          sw.NewLine = "  ";
          new WagonCompositionSerializer().Write(composition.Composition, sw);
        }

        yield return sb.ToString();
      }
      else if (DynamicProfile != null)
      {
        if (!string.IsNullOrWhiteSpace(DynamicProfile.Filename))
        {
          yield return "DynamicProfile=" + DynamicProfile.Filename;
        }
        else
        {
          yield return "DynamicProfile=" + DynamicProfile.Name;
        }
      }
    }
  }
}
