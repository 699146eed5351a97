/*
 * Finds the platform edge point as a lateral and height offset from the track centre near the
 * section's scanned station. TryGetSteppingPoint reads the traced lines marked "Platform" from the
 * section's objects folder and keeps those the track centre projects onto. For each line, it
 * samples the track every resolution step within a station window and projects each centre point
 * onto the line and back to track offsets. It keeps the sample extreme on the nearest side, then
 * picks the line whose result lies closest to the centre.
 */
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.IO.Track.Lines;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Profile.Export.ClearRoute
{
    internal sealed class ClearRouteSteppingPointCalculation
    {
        private const string FeatureCode = "Platform";
        private const double DefaultRange = 2.5;
        private const double DefaultResolution = 0.1;

        /// <summary>
        /// The window is the scanned station ± range, clipped to the track ends. For example,
        /// station 100 with range 2.5 gives 97.5 to 102.5, or 98 to 102.5 if the track begins at
        /// 98. Range must exceed the resolution so that at least two samples can be taken.
        /// </summary>
        private ClearRouteSteppingPointCalculation(BSplineTrack track, ITrackInfo trackInfo, double range = DefaultRange, double calculationResolution = DefaultResolution)
        {
            Track = track ?? throw new ArgumentNullException(nameof(track));
            if (trackInfo == null) { throw new ArgumentNullException(nameof(trackInfo)); }

            if (calculationResolution <= 0) { throw new ArgumentOutOfRangeException(nameof(calculationResolution)); }
            if (range <= calculationResolution) { throw new ArgumentOutOfRangeException(nameof(range)); }

            LocalStationFrom = Math.Max(trackInfo.LocalStation - range, track.LocalBeginStation);
            LocalStationTo = Math.Min(trackInfo.LocalStation + range, track.LocalEndStation);
            CalculationResolution = calculationResolution;
        }

        private BSplineTrack Track { get; }

        private double LocalStationFrom { get; }

        private double LocalStationTo { get; }

        private double CalculationResolution { get; }

        /// <summary>
        /// Returns false without an exception when the track or track info is missing, the folder
        /// is absent, or no usable lines exist. A line for which no sample projects validly still
        /// throws ArgumentException out of this method.
        /// </summary>
        public static bool TryGetSteppingPoint(ScanSection section, string objectsFolderPath, out CoordinateOffset steppingPoint)
        {
            if (section is null) { throw new ArgumentNullException(nameof(section)); }

            steppingPoint = default(CoordinateOffset);

            var track = section.Track;
            var trackInfo = section.TrackInfo;
            if (track is null || trackInfo is null) { return false; }

            var dir = new DirectoryInfo(Path.Combine(objectsFolderPath, section.Analysis3DName));
            if (!dir.Exists) { return false; }

            var lines = EnumerateValidShapeTracingLines(dir, trackInfo).ToArray();
            if (lines.Length == 0) { return false; }

            var calc = new ClearRouteSteppingPointCalculation(track, trackInfo);

            // The smallest absolute lateral wins, so the platform edge nearest the track centre is
            // chosen when several lines qualify.
            var steppingPointOffsets = lines
                .Select(line => calc.GetSteppingPointOffset(line))
                .OrderBy(o => Math.Abs(o.Lateral))
                .ToArray();

            steppingPoint = steppingPointOffsets[0];
            return true;
        }

        /// <summary>
        /// The side is taken from the sample nearest the centre. On the positive side the largest
        /// lateral is kept, otherwise the most negative. The lowest height is kept in both cases,
        /// possibly from a different sample. For example, laterals 1.2, 1.5, 1.4 with heights 0.9,
        /// 0.8, 0.95 give (1.5, 0.8).
        /// </summary>
        private CoordinateOffset GetSteppingPointOffset(ShapeTracingLine line)
        {
            var offsets = EnumerateSteppingPointOffsets(line)
                .OrderBy(o => Math.Abs(o.Lateral))
                .ToList();

            if (offsets.Count == 0)
            {
                throw new ArgumentException($"no stepping points calculated [{LocalStationFrom} : {LocalStationTo}] res={CalculationResolution}");
            }

            return offsets[0].Lateral > 0
                ? new CoordinateOffset(offsets.Max(p => p.Lateral), offsets.Min(p => p.Height))
                : new CoordinateOffset(offsets.Min(p => p.Lateral), offsets.Min(p => p.Height));
        }

        private IEnumerable<CoordinateOffset> EnumerateSteppingPointOffsets(ShapeTracingLine line)
        {
            // Steps are added repeatedly, so rounding can drop a sample at exactly LocalStationTo.
            // The sequence is lazy and is evaluated once by ToList in the caller.
            for (var ls = LocalStationFrom; ls <= LocalStationTo; ls += CalculationResolution)
            {
                var localTrackInfo = Track.LocalTrack.EvaluateAtLocalStation(ls);

                var fixedAbsoluteProjection = line.Projection.Project(localTrackInfo.TrackCenter);
                if (!fixedAbsoluteProjection.IsValid()) { continue; }

                // The point found on the traced line is projected back onto the track so the
                // offset is measured against the track centre at that point's own station.
                var fixedTrackProjection = Track.LocalTrackProjection.Project(fixedAbsoluteProjection.PointOnSpline, true);
                if (!fixedTrackProjection.IsValid()) { continue; }

                var fixedOffsetToCenter = fixedTrackProjection.MeasureOffsetToCenter(true, false);
                yield return fixedOffsetToCenter;
            }
        }

        /// <param name="gso2ObjectsDir">This is e.g. C:\standard_p\ScanGauge\STU0P\Objects</param>
        private static IEnumerable<ShapeTracingLine> EnumerateValidShapeTracingLines(DirectoryInfo gso2ObjectsDir, ITrackInfo trackInfo)
        {
            if (!gso2ObjectsDir.Exists) { yield break; }

            foreach (var file in gso2ObjectsDir.EnumerateFiles("*.sl"))
            {
                using (var fs = file.OpenRead())
                {
                    var line = ShapeTracingLineIo.Read(fs);
                    // The comparison is ordinal and case-sensitive against "Platform". Each file
                    // is opened, read and closed before the next one, even when the line is
                    // skipped.
                    if (string.Equals(line.FreatureCode, FeatureCode))
                    {
                        if (line.Projection.Project(trackInfo.TrackCenter).IsValid())
                        {
                            yield return line;
                        }

                        continue;
                    }
                }
            }
        }
    }
}
