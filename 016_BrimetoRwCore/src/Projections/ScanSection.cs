/*
 * Describes one slice of scan data along a track, centered at a local chainage and reaching
 * HalfSectionThickness to either side. The constructor checks the name, the track, that the
 * chainage lies within the track's station range, and that the thickness is positive. Track info
 * at the start, center and end of the slice is evaluated on first access and cached; start and end
 * are clamped to the track's ends. All properties are set only by the constructor, so the cached
 * values stay consistent with them.
 */
using System;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.Core.Projections
{
    /// <summary>
    /// Holds additional information about a given scancloud section along a track
    /// </summary>
    public class ScanSection
    {
        /// <summary>
        /// Stamps the section with the current time and leaves Points null.
        /// </summary>
        public ScanSection(string analysis3DName, BSplineTrack track, double localChainage, double halfSectionThickness, BSplineTrack[] sideTracks)
            : this(analysis3DName, DateTimeOffset.Now, track, localChainage, halfSectionThickness, sideTracks, null)
        {
        }

        public ScanSection(string analysis3DName, DateTimeOffset timestamp, BSplineTrack track, double localChainage, double halfSectionThickness, BSplineTrack[] sideTracks, ScanSectionPoint[] points)
        {
            // An empty name is rejected as well as a null one, both with ArgumentNullException.
            if (string.IsNullOrEmpty(analysis3DName))
            {
                throw new ArgumentNullException(nameof(analysis3DName));
            }
            if (track == null)
            {
                throw new ArgumentNullException(nameof(track));
            }
            // The range is inclusive, so a chainage exactly at the begin or end station is
            // accepted.
            if (localChainage < track.LocalBeginStation || localChainage > track.LocalEndStation)
            {
                string s = string.Format("{0:F3}m is out of range [{1:F3}m:{2:F3}m]", localChainage, track.LocalBeginStation, track.LocalEndStation);
                throw new ArgumentOutOfRangeException(nameof(localChainage), s);
            }
            // A zero thickness is rejected together with negative ones.
            if (halfSectionThickness <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(halfSectionThickness));
            }
            Analysis3DName = analysis3DName;
            Timestamp = timestamp;
            Track = track;
            LocalChainage = localChainage;
            HalfSectionThickness = halfSectionThickness;
            // A null side-track array is replaced by an empty one, so SideTracks is never null.
            SideTracks = sideTracks ?? new BSplineTrack[] {};
            // The array reference is stored as given and may be null, for example when the shorter
            // constructor is used.
            Points = points;
        }

        public string Analysis3DName { get; private set; }

        public DateTimeOffset Timestamp { get; private set; }

        public BSplineTrack Track { get; private set; }

        public double LocalChainage { get; private set; }

        public double HalfSectionThickness { get; private set; }

        public BSplineTrack[] SideTracks { get; private set; }

        public ScanSectionPoint[] Points { get; private set; }

        public ITrackInfo StartInfo
        {
            get
            {
                // The evaluation runs once; later reads return the cached track info.
                if(_startInfo == null)
                {
                    var first = Track.LocalBeginStation;
                    // Example: chainage 5 with half thickness 10 and a begin station of 0 gives
                    // -5, which is clamped to 0.
                    var start = LocalChainage - HalfSectionThickness;
                    // check if we partially exceed the left boundary of the track
                    start = start < first ? first : start;
                    // we're outside of the track beginning
                    _startInfo = Track.EvaluateAtLocalStation(start);
                }
                return _startInfo;
            }
        }

        public ITrackInfo TrackInfo
        {
            get
            {
                // Evaluates the track at the section's own chainage, which the constructor has
                // already checked to be in range.
                if (_trackInfo == null)
                {
                    var station = LocalChainage;
                    _trackInfo = Track.EvaluateAtLocalStation(station);
                }
                return _trackInfo;
            }
        }

        public ITrackInfo EndInfo
        {
            get
            {
                if(_endInfo == null)
                {
                    var last = Track.LocalEndStation;
                    // Example: chainage 95 with half thickness 10 and an end station of 100 gives
                    // 105, which is clamped to 100.
                    var end = LocalChainage + HalfSectionThickness;
                    // check if we partially exceed the right boundary of the track
                    end = end > last ? last : end;
                    // we're outside of the track ending
                    _endInfo = Track.EvaluateAtLocalStation(end);
                }
                return _endInfo;
            }
        }

        public override string ToString()
        {
            return Analysis3DName;
        }

        /// <summary>
        /// Lazily filled caches; each stays null until its property is first read.
        /// </summary>
        private ITrackInfo _startInfo, _trackInfo, _endInfo;
    }
}
