/*
 * Writes a profile slice as a LAS 1.4 file with colour, plus a .meta text file beside it, and
 * returns the number of points written. The slice's points are copied into a new cloud on a worker
 * thread and registered in the project database to get an id. They are exported by that id, and
 * the id is removed again afterwards. Each cancellation checkpoint returns 0.
 */
using System.Numerics;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Core.Utils;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Output
{
    internal sealed class LazAndMetaOutput : IProfileOutput
    {
        public string Extension => ".laz";

        private static readonly LasExportParameters LasExportParameters = new LasExportParameters()
        {
            ExportColor = true,
            LasVersion = SdeLasVersion.era_14
        };

        public async Task<long> CreateOutputAsync(SdeProfileSection section, StationInterval interval, string filename, CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(section);
            ArgumentNullException.ThrowIfNull(interval);

            IAnalysis3D? analysis = interval.Analysis ?? throw new InvalidOperationException("analysis not set");
            BSplineTrack? track = interval.Track;
            ITrackInfo? trackInfo = interval.TrackInfo;

            string? trackName = analysis.PrimaryTrack?.Name;

            if (track == null || trackName == null)
            {
                throw new InvalidOperationException("track not set");
            }
            if (trackInfo == null)
            {
                throw new InvalidOperationException("track info not set");
            }

            // Built up front from the interval's track and station; it is used only for the
            // metadata header at the end.
            var scanSection = new ScanSection(analysis.Header, track, trackInfo.LocalStation, interval.HalfProfileThickness,
                Array.Empty<BSplineTrack>());

            if (ct.IsCancellationRequested)
            {
                return 0L;
            }

            using Cloud cloud = await Task.Run(() => section.CreateCloudFromFilter(
                delegate
                {
                    // Progress callback: tells the library to stop as soon as the token is
                    // cancelled.
                    return ct.IsCancellationRequested ? SdeException.StopProcess() : SdeException.Continue();
                }), ct);

            if (ct.IsCancellationRequested)
            {
                return 0L;
            }

            Database db = GedoScan2Project.Current.Database;
            CloudId dbo = await Task.Run(() => db.AddCloudId(cloud), ct);
            // The count is read from the database object before export, and it is the value the
            // method returns.
            var pointCount = dbo.PointCount;
            try
            {
                await Task.Run(() => db.ExportLas(new[] { (Brimeto.Sde.DbObject)dbo }, filename, LasExportParameters, delegate
                {
                    return ct.IsCancellationRequested ? SdeException.StopProcess() : SdeException.Continue();
                }), ct);
            }
            finally
            {
                // Runs even when export fails or stops, so the temporary id is always removed.
                await Task.Run(() => Database.RemoveId(dbo));
            }

            if (ct.IsCancellationRequested)
            {
                // A cancelled export deletes the output file, which may be partly written, and
                // skips the metadata.
                File.Delete(filename);
                return 0L;
            }

            // The metadata path replaces the last .laz in the file name with .meta, ignoring case,
            // so Km12.LAZ becomes Km12.meta.
            var writer = new SectionTextWriter(filename.ReplaceLastOccurrence(Extension, ".meta", StringComparison.OrdinalIgnoreCase), SectionTextWriter.Mode.Extended);
            writer.WriteHeaderOnly(scanSection, trackName);
            return pointCount;
        }
    }
}
