/*
 * Writes a profile as a text section file, with the mode choosing between the basic and extended
 * point formats and their extensions. CreateOutputAsync checks the interval and takes the header
 * track name from the analysis's primary track. It builds the ScanSection with the side tracks and
 * the mapped points and hands them to SectionTextWriter. It then logs and returns the count that
 * WriteSectionAsync reports.
 */
using System.Diagnostics;
using System.Globalization;
using Brimeto.Rw.Core.Projections;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Output
{
    /// <summary>
    /// Write section in text format.
    /// </summary>
    internal class SectionTextOutput : ProfileOutputBase
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(nameof(SectionTextOutput));

        /// <summary>
        /// Instantiate an ascii section output
        /// </summary>
        /// <param name="mode"></param>
        public SectionTextOutput(SectionTextWriter.Mode mode)
        {
            // Fixed for the instance; Extension throws ArgumentOutOfRangeException for any value
            // other than Basic or Extended.
            Mode = mode;
        }

        /// <summary>
        /// Writer mode describes the output format for points
        /// </summary>
        public SectionTextWriter.Mode Mode { get; }

        /// <inheritdoc/>
        public override string Extension => Mode switch
        {
            SectionTextWriter.Mode.Basic => ".sxt",
            SectionTextWriter.Mode.Extended => ".esxt",
            _ => throw new ArgumentOutOfRangeException()
        };

        public override async Task<long> CreateOutputAsync(SdeProfileSection section, StationInterval interval, string filename, CancellationToken ct)
        {
            ArgumentNullException.ThrowIfNull(section);
            ArgumentNullException.ThrowIfNull(interval);

            var analysis = interval.Analysis;
            if (analysis == null)
            {
                throw new InvalidOperationException("analysis not set");
            }

            var track = interval.Track;
            var trackInfo = interval.TrackInfo;
            // The name written to the header comes from the analysis's primary track, not from
            // interval.Track; a missing name fails the same way as a missing track.
            var trackName = analysis.PrimaryTrack?.Name;
            if (track == null || trackName == null)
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
            // Checked before any file is opened, so a cancellation here leaves no file behind.
            if (ct.IsCancellationRequested)
            {
                return 0;
            }

            var sw = Stopwatch.StartNew();
            // A new writer for each call, one per file.
            var writer = new SectionTextWriter(filename, Mode);
            var written = await writer.WriteSectionAsync(scanSection, trackName, points, ct);
            sw.Stop();
            Logger.InfoFormat(CultureInfo.InvariantCulture, "{0} points written to {1} in {2:F3}s", written, filename, sw.Elapsed.TotalSeconds);
            return written;
        }
    }
}
