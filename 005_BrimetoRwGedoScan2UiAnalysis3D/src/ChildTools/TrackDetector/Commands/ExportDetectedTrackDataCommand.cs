/*
 * Writes the accepted track points to a CSV file chosen by the user, one row per point.
 * EnumerateItems turns each DetectionResult into a DetectedTrackItem that carries a running number
 * starting at 1 and the lateral offset of its centre from the primary track. DoExecute streams
 * those items through a DetectedTrackWriter, which is set up with the app's CSV delimiter, number
 * format and unit styles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;

using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.IO.CsvFiles.TrackDetection;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands
{
    public class ExportDetectedTrackDataCommand : CommandBase
    {
        public ExportDetectedTrackDataCommand(TrackDetectorTool trackDetectorTool)
        {
            TrackDetectorTool = trackDetectorTool ?? throw new ArgumentNullException(nameof(trackDetectorTool));
            // Listening on TrackData.Count keeps CanExecute current as points are added or
            // removed, and at least two points are required.
            ListenOn(trackDetectorTool.TrackData, vm => vm.Count);
        }

        private TrackDetectorTool TrackDetectorTool { get; }

        private BSplineTrack PrimaryTrack => TrackDetectorTool.PrimaryTrack;
        private ObservableCollection<DetectionResult> TrackData => TrackDetectorTool.TrackData;

        public override bool CanExecute(object parameter) => AppArmor.Check(202u) && TrackData.Count >= 2;

        protected override void DoExecute(object parameter)
        {
            const string filter = "Comma Separated Files|*.csv";
            if (!ExportDialog.ExportFile(filter, out string filename))
                return;

            (string? delimiter, NumberFormatInfo? numberFormat) = AppSettings.Default.GetCsvExportSettings();
            // The writer takes a single char, so a delimiter that is not exactly one character
            // stops the export before the file is created.
            if (delimiter.Length != 1)
                throw new InvalidOperationException(delimiter);

            DistanceUnitSystem system = UnitsManager.DistanceUnitSystem;
            // Gauge-sized values use the short-distance style and chainage uses the long-distance
            // style, both of the same unit system.
            var gcStyle = UnitsManager.GetAsciiExportStyle(system, UnitType.ShortDistance);
            var chainageStyle = UnitsManager.GetAsciiExportStyle(system, UnitType.LongDistance);
            using var s = File.Create(filename);
            // AutoFlush is off, so rows are flushed once after all of them are written.
            using var w = new DetectedTrackWriter(s, system, gcStyle, chainageStyle, delimiter[0], numberFormat)
            {
                AutoFlush = false
            };

            foreach (DetectedTrackItem item in EnumerateItems())
            {
                w.WriteCsvItem(item);
            }
            w.Flush();
        }

        public IEnumerable<DetectedTrackItem> EnumerateItems()
        {
            var measureTrack = PrimaryTrack;

            // Numbering starts at 1 and follows the order of TrackData.
            int cnt = 1;
            foreach (DetectionResult result in TrackData)
            {
                LocalTrackData data = result.LocalTrackData;

                // Measure distance of center track offset from the reference track:
                double lateral = double.NaN;
                // Lateral stays NaN when there is no primary track or the projection fails, and
                // such rows are still written.
                if (measureTrack != null && measureTrack.TryProject(true, data.TrackCenter, false, out var pr))
                {
                    lateral = ((ILocalTrackProjectionResult)pr).MeasureOffsetToCenter().Lateral;
                }

                yield return new DetectedTrackItem(cnt++, result.Confidence, data.LocalChainageEstimate, data.LeftRail, data.TrackCenter,
                                                   data.RightRail, data.SignedCant, data.Gauge, Side.Left, Side.Left, lateral);
            }
        }
    }
}
