/*
 * An immutable station/speed pair used as one entry of the speed table; equality compares both
 * doubles with Double.Equals, so two NaN values count as equal.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.TrackSpeed
{
    public readonly struct TrackSpeedMetadataItem : IEquatable<TrackSpeedMetadataItem>
    {
        public readonly double Station;
        public readonly double Speed;

        public TrackSpeedMetadataItem(double station, double speed)
        {
            this.Station = station;
            this.Speed = speed;
        }

        /// <summary>
        /// An infinite speed still counts as defined; only the station must be finite.
        /// </summary>
        public bool IsUndefined => 
            Double.IsNaN(this.Station) || 
            Double.IsInfinity(this.Station) ||
            Double.IsNaN(this.Speed);

        public bool Equals(TrackSpeedMetadataItem other) 
            => this.Station.Equals(other.Station) && this.Speed.Equals(other.Speed);

        public override string ToString() 
            => String.Format(NumberFormatInfo.InvariantInfo, "station {0:0.0##} speed {1}", this.Station, this.Speed);
    }
}
