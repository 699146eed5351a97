/*
 * Holds one cross-profile position, given either as a global station or as an internal chainage,
 * together with a thickness checked against a fixed range. ToGlobalStation turns either form into
 * a Station and attaches the track's chainage line when a track is given.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;


namespace Brimeto.Rw.GedoScan2.IO.Profiles {

    public readonly struct CustomProfileParameters {
        /// <summary>
        /// Inclusive bounds: a thickness of 0.001 or 1000 is accepted, 0.0005 throws.
        /// </summary>
        public const double MinThickness = 1E-3;
        public const double MaxThickness = 1E3;

        /// <summary>
        /// The public constructors set exactly one of these two; a default instance has neither,
        /// and ToGlobalStation then throws when it reads Value.
        /// </summary>
        private readonly Station? _globalStation;
        private readonly double? _internalStation;

        /// <summary> C'tor using global station </summary>
        /// <param name="globalStation">global station (km-distance) of cross profile</param>
        /// <param name="thickness">thickness of profile</param>
        /// <exception cref="ArgumentOutOfRangeException">if profile thickness is out of range [MinThickness:MaxThickness]</exception>
        public CustomProfileParameters(Station globalStation, double thickness) : this(thickness) {
            _internalStation = null;
            _globalStation = globalStation;
        }

        /// <summary> C'tor using internal chainage </summary>
        /// <param name="internalStation">internal chainage of cross profile</param>
        /// <param name="thickness">thickness of profile</param>
        /// <exception cref="ArgumentOutOfRangeException">if profile thickness is out of range [MinThickness:MaxThickness]</exception>
        public CustomProfileParameters(double internalStation, double thickness) : this(thickness) {
            _internalStation = internalStation;
            _globalStation = null;
        }

        /// <summary>
        /// Shared validation that both public constructors run first; each then sets the one
        /// station field it owns.
        /// </summary>
        private CustomProfileParameters(double thickness) {
            _internalStation = null;
            _globalStation = null;
            if (thickness < MinThickness || thickness > MaxThickness) {
                throw new ArgumentOutOfRangeException(nameof(thickness),
                    String.Format(NumberFormatInfo.InvariantInfo, "Profile thickness {0} m is out of range [{1}:{2}]",
                        thickness, MinThickness, MaxThickness));
            }
            Thickness = thickness;
        }

        public double Thickness { get; }

        /// <summary>
        /// Without a track, the stored global station is returned unchanged, or the internal value
        /// is wrapped as a station. With a track, a global station gets the track's chainage line
        /// set on a copy. An internal value outside the line's internal begin and end is wrapped
        /// together with the line but not converted; any other internal value is converted to a
        /// global station.
        /// </summary>
        public Station ToGlobalStation(BSplineTrack track) {
            if (track == null) {
                return _globalStation ?? new Station(_internalStation.Value);
            }
            ChainageLine l = track.ChainageLine;
            if (_globalStation.HasValue) {
                Station s = _globalStation.Value;
                Station.SetChainageLine(ref s, l);
                return s;
            } else {
                double g = _internalStation.Value;
                if (g < l.InternalBeginStation || g > l.InternalEndStation) {
                    return new Station(g, false, l);
                }
                return track.ChainageLine.ConvertInternalToGlobalStation(g);
            }
        }

    }
}
