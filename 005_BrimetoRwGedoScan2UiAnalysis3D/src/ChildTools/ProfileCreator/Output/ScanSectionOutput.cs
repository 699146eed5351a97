/*
 * Writes a profile as a binary section file through ScanSectionWriter. CreateOutputAsync first
 * checks that the interval carries an analysis, a track and track info. It then collects the side
 * tracks, maps the section points from world to profile coordinates and builds the ScanSection
 * header. The blocking write runs on a worker thread, and the point count and time are logged.
 * WriteScanSection filters each point, stops on cancellation, and removes the file when the run is
 * cancelled or empty, returning 0 in both cases.
 */
using System.Diagnostics;
using System.Globalization;
using Brimeto.Rw.Core.Filter;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.IO.BinaryStreams.Sections;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Output
{
    /// <summary>
    /// Write section in '.sect' format (=ScanSectionXY in Rw.Core)
    /// </summary>
    internal class ScanSectionOutput : ProfileOutputBase
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(nameof(ScanSectionOutput));

        /// <summary>
        /// The actual file extension used to store a scan profile section (including dot).
        /// </summary>
        public const string FileExtension = ".sect";

        /// <summary>
        /// Clients know this file extension
        /// </summary>
        public override string Extension => FileExtension;

        public override async Task<long> CreateOutputAsync(SdeProfileSection section, StationInterval interval, string filename, CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(section);
            ArgumentNullException.ThrowIfNull(interval);

            var analysis = interval.Analysis;
            var track = interval.Track;
            var trackInfo = interval.TrackInfo;
            if (analysis == null)
            {
                throw new InvalidOperationException("analysis not set");
            }

            if (track == null)
            {
                throw new InvalidOperationException("track not set");
            }

            if (trackInfo == null)
            {
                throw new InvalidOperationException("track info not set");
            }

            var sideTracks = GetSideTracks(analysis, trackInfo);
            var points = section.MapFromWorldToProfile();
            var scanSection = new ScanSection(analysis.Header, track, trackInfo.LocalStation, interval.HalfProfileThickness, sideTracks);

            var sw = Stopwatch.StartNew();
            // Task.Run keeps the synchronous file write off the caller's thread; if the token is
            // already cancelled before the work starts, the task is cancelled and the await throws
            // instead of returning 0.
            var pointsWritten = await Task.Run(() => WriteScanSection(filename, points, scanSection, ct), ct);
            sw.Stop();
            Logger.InfoFormat(CultureInfo.InvariantCulture, "{0} points written to {1} in {2:F3}s", pointsWritten, filename, sw.Elapsed.TotalSeconds);
            return pointsWritten;
        }

        /// <summary>
        /// Writes points to a file stream using a <see cref="ScanSectionWriter"/> instance.
        /// If the operation fails or no point is written at all then the created file will be removed
        /// and the method returns <c>0</c>.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="points"></param>
        /// <param name="section"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        private static long WriteScanSection(string filename, IEnumerable<ScanSectionPoint> points, ScanSection section, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            var filter = new ScanSectionPointFilter();
            long pointsWritten = 0;
            // File.Create replaces any existing file of that name; the stream and the writer are
            // disposed at the end of the block, so the file is closed before it may be deleted
            // below.
            using (var fs = File.Create(filename))
            using (var writer = new ScanSectionWriter(fs, section))
            {
                foreach (var point in points)
                {
                    // Cancellation ends the loop rather than returning, so the writer is still
                    // disposed before the cleanup below.
                    if (ct.IsCancellationRequested)
                    {
                        break;
                    }

                    // Points the filter rejects by lateral and height are skipped and not counted.
                    if (!filter.Accept(point.Lateral, point.Height))
                    {
                        continue;
                    }

                    writer.Write(point);
                    pointsWritten++;
                }
            }

            // A cancelled run leaves a partial file and an empty run leaves a file without points;
            // both are deleted, so no unusable output remains.
            if (ct.IsCancellationRequested || pointsWritten == 0)
            {
                File.Delete(filename);
                return 0;
            }

            return pointsWritten;
        }
    }
}
