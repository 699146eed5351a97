/*
 * Holds a sorted table of station/speed pairs and tells which speed applies at a track position.
 * The station comes from either the chainage line or the local axis, chosen by a flag fixed at
 * construction. The constructor checks and sorts the items, and TryGetSpeed scans neighbouring
 * pairs of that sorted array. WriteCustomData and Read use the same field order, and Read passes
 * its items back through the constructor, so decoded data goes through the same checks as new
 * data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.TrackSpeed
{
    public sealed class TrackSpeedMetadata : GenericMetadata
    {
        /// <summary>
        /// The base size is computed from the raw list before any check runs; GetSize accepts null,
        /// so a null list still reaches the ArgumentNullException below.
        /// </summary>
        public TrackSpeedMetadata(IList<TrackSpeedMetadataItem> items, bool stationRefersToChainageLine) : 
            base
            (
                GetSize(items),
                GenericMetadataType.TrackSpeed,
                1)
        {
            // An empty list is rejected with the same exception type as a null one.
            if (items == null || items.Count == 0) throw new ArgumentNullException(nameof(items));
            
            if (items.Any(a => a.IsUndefined)) 
                throw new ArgumentException("invalid item");
            
            // Distinct uses default double equality, so 5.0 and 5.0 count as duplicates while 5.0
            // and 5.0000001 do not.
            if(items.Select(s => s.Station).Distinct().Count() != items.Count) 
                throw new ArgumentException("duplicate station values");

            this.StationRefersToChainageLine = stationRefersToChainageLine;
            // Sorting into a new array lets TryGetSpeed treat neighbouring entries as intervals;
            // the caller's list is not kept.
            this.Items = items.OrderBy(o => o.Station).ToArray();
        }
        public bool StationRefersToChainageLine { get; }

        public TrackSpeedMetadataItem[] Items { get; }

        public bool TryGetSpeed(ITrackInfo ti, out double speed)
        {
            if (ti == null)
            {
                speed = double.NaN;
                return false;
            }

            var station = this.StationRefersToChainageLine ? ti.InternalStation : ti.LocalStation;

            // Each pair forms a half-open interval [prev, next) that carries prev's speed. With
            // items (0, 80), (100, 120), (250, 60), station 150 gives 120. The last item's speed
            // applies from its station on, so station 250 gives 60, while -5 returns false with
            // speed 0. A single-item table never enters the loop.
            for (int i = 1, count = this.Items.Length; i < count; i++)
            {
                var prev = this.Items[i - 1];
                var next = this.Items[i];

                if (prev.Station <= station && station < next.Station)
                {
                    speed = prev.Speed;
                    return true;
                }
            }

            var last = this.Items[this.Items.Length - 1];
            if (station >= last.Station)
            {
                speed = last.Speed;
                return true;
            }

            speed = 0;
            return false;
        }

        public override string ToString() 
        {
            var fmt = NumberFormatInfo.InvariantInfo;
            var refer = this.StationRefersToChainageLine ? "global chainage line" : "local axis";
            return String.Format(fmt, "TrackSpeedMetadata with {0} entries (station refers to {1})", this.Items.Length, refer);
        }


        #region IGenericMetadata

        internal override bool SupportsLocalChainageTransform => false;

        public override bool Equals(GenericMetadata other)
        {
            if (!(other is TrackSpeedMetadata that))
                return false;

            int count = this.Items.Length;
            if (that.StationRefersToChainageLine != this.StationRefersToChainageLine || that.Items.Length != count)
                return false;

            for (int i = 0; i < count; i++)
            {
                var thatItem = that.Items[i];
                var thisItem = this.Items[i];

                if (!thatItem.Equals(thisItem)) 
                    return false;
            }

            return true;
        }

        internal override void ModifyLocalChainage(Func<double, double> localChainageTransform)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The constructor copies Items into a new sorted array, so the clone shares no array with
        /// this instance.
        /// </summary>
        internal override GenericMetadata Clone() 
            => new TrackSpeedMetadata(this.Items, this.StationRefersToChainageLine);


        #endregion

        #region Serialization

        /// <summary>
        /// The layout is the flag, then the item count, then station and speed for each item in
        /// sorted order; Read expects exactly this order.
        /// </summary>
        protected override int WriteCustomData(byte[] buffer, int offset)
        {
            offset = ByteConverter.Write(buffer, offset, this.StationRefersToChainageLine);
            offset = ByteConverter.Write(buffer, offset, this.Items.Length);
            foreach (var item in this.Items)
            {
                offset = ByteConverter.Write(buffer, offset, item.Station);
                offset = ByteConverter.Write(buffer, offset, item.Speed);
            }
            return offset;
        }

        internal static int Read(int typeVersion, byte[] buffer, int offset, out GenericMetadata meta)
        {
            if (typeVersion != 1) throw new NotSupportedException();

            offset = ByteConverter.Read(buffer, offset, out bool stationRefersToChainageLine);
            offset = ByteConverter.Read(buffer, offset, out int ct);
            // Each item takes 16 bytes, so a count larger than the remaining bytes divided by 16
            // is rejected before the array is allocated.
            if (ct < 0 || ct > (buffer.Length - offset) / (2 * 8))
                throw new ArgumentOutOfRangeException(nameof(buffer));
            var arr = new TrackSpeedMetadataItem[ct];

            for (int i = 0; i < ct; i++)
            {
                offset = ByteConverter.Read(buffer, offset, out double station);
                offset = ByteConverter.Read(buffer, offset, out double speed);

                arr[i] = new TrackSpeedMetadataItem(station, speed);
            }
            
            // A zero count, duplicate stations or NaN values read from the buffer make the
            // constructor throw here.
            meta = new TrackSpeedMetadata(arr, stationRefersToChainageLine);
            return offset;
        }

        private static int GetSize(IList<TrackSpeedMetadataItem> items)
        {
            if (items == null) return 4 + 1 + 8 + 4;
            return 4 + 1 + 8 + 4 + items.Count * 2 * 8;
        }

        #endregion
    }
}
