/*
 * Stores height offset samples sorted along the local station and applies the sample nearest a
 * given station to a local track description. Samples come from comma-separated text through
 * TryParse, from the binary form through Read, or from a list passed in. The constructor sorts
 * them and caches the station array and its two ends, which GetClosestItem uses for clamping and
 * binary search. Create, the track evaluator extension, picks the nearest sample and lets it shift
 * the track info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track.Metadata.Extensions;
using Brimeto.Rw.Core.Track.TrackInfo;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset
{
    public class TrackHeightOffsetMetadata : GenericMetadata, ILocalTrackEvaluatorExtension
    {
        private const int Size = 12 + 4;

        /// <summary>
        /// Lines that do not parse, such as a header or a blank line, are skipped rather than
        /// failing the whole read; only a reader with no valid line returns false.
        /// </summary>
        public static bool TryParse(TextReader reader, out TrackHeightOffsetMetadata result)
        {
            if (reader == null) 
                throw new ArgumentNullException();

            var items = new List<TrackHeightOffsetMetadataItem>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (TrackHeightOffsetMetadataItem.TryParse(line, out var item))
                    items.Add(item);
            }

            if (items.Count == 0)
            {
                result = null;
                return false;
            }

            result = new TrackHeightOffsetMetadata(items);
            return true;
        }

        private readonly TrackHeightOffsetMetadataItem[] _items;
        private readonly double _min;
        private readonly double _max;
        private readonly double[] _localStations;

        public TrackHeightOffsetMetadata(IList<TrackHeightOffsetMetadataItem> items) : 
            base(
                GetSizeInBytes(items), 
                GenericMetadataType.TrackHeightOffsetMetadata, 
                1)
        {
            // The list must hold at least one item, because the first and last stations are read
            // right away.
            _items = items.OrderBy(o => o.LocalStation).ToArray();
            _localStations = _items.Select(s => s.LocalStation).ToArray();
            _min = _localStations[0];
            _max = _localStations[_localStations.Length - 1];
        }

        public IEnumerable<TrackHeightOffsetMetadataItem> Items => _items;

        public ILocalTrackInfo Create(ILocalTrackInfo ti)
        {
            if (ti == null)
                return null;

            var item = GetClosestItem(ti.LocalStation);
            return item.ApplyOffsets(ti);
        }

        public TrackHeightOffsetMetadataItem GetClosestItem(double localStation)
        {
            // Stations outside the sampled range are clamped to the first or last sample.
            if (localStation <= _min) return _items[0];
            if (localStation >= _max) return _items[_items.Length - 1];

            int bi = Array.BinarySearch(_localStations, localStation);
            if (bi >= 0) return _items[bi];

            // The complement of a negative BinarySearch result is the index of the first larger
            // station, so bi-1 and bi bracket the query. With stations 0, 10, 20, a query of 14
            // gives bi 2, down 4 and up 6, so the sample at 10 is chosen. A query of 15 is a tie
            // and picks the sample at 20.
            bi = ~bi;
            var down = localStation - _localStations[bi - 1];
            var up = _localStations[bi] - localStation;

            return down < up ? _items[bi - 1] : _items[bi];
        }

        public override bool Equals(GenericMetadata other)
        {
            if (!(other is TrackHeightOffsetMetadata that))
                return false;

            // Comparing the range ends first rejects many differing sets before the item loop;
            // items are then compared pairwise in sorted order.
            if (!that._min.Equals(this._min) || !that._max.Equals(this._max))
                return false;

            var thisItems = this._items;
            var thatItems = that._items;

            int count = thisItems.Length;
            if (thatItems.Length != count)
                return false;

            for (int i = 0; i < count; i++)
            {
                if (!thisItems[i].Equals(thatItems[i]))
                    return false;
            }

            return true;
        }

        internal override bool SupportsLocalChainageTransform => false;

        internal override void ModifyLocalChainage(Func<double, double> localChainageTransform)
        {
            throw new NotSupportedException();
        }
        
        internal override GenericMetadata Clone()
        {
            var clonedItems = new List<TrackHeightOffsetMetadataItem>(_items.Length);
            // Each item is copied and the constructor sorts again, so the clone shares neither
            // items nor arrays with this instance.
            clonedItems.AddRange(_items.Select(s => s.Clone()));
            return new TrackHeightOffsetMetadata(clonedItems);
        }


        #region Serialization

        /// <summary>
        /// The layout is the item count followed by each item in sorted order, in the
        /// variable-length form that the item class writes.
        /// </summary>
        protected override int WriteCustomData(byte[] buffer, int offset)
        {
            var ct = this._items.Length;
            offset = ByteConverter.Write(buffer, offset, ct);

            foreach (var item in this._items) 
                offset = TrackHeightOffsetMetadataItem.Write(buffer, offset, item);

            return offset;
        }

        internal static int Read(int typeVersion, byte[] buffer, int offset, out GenericMetadata result)
        {
            if (typeVersion != 1)
                throw new NotSupportedException(typeVersion.ToString());

            offset = ByteConverter.Read(buffer, offset, out int ct);
            // An item takes at least 26 bytes (three doubles and two length bytes with empty
            // strings), so larger counts are rejected before the array is allocated.
            if (ct < 0 || ct > (buffer.Length - offset) / (8 + 8 + 8 + 1 + 1))
                throw new ArgumentOutOfRangeException(nameof(buffer));
            var arr = new TrackHeightOffsetMetadataItem[ct];

            for (int i = 0; i < ct; i++)
            {
                offset = TrackHeightOffsetMetadataItem.Read(buffer, offset, out var item);
                arr[i] = item;
            }

            result = new TrackHeightOffsetMetadata(arr);
            return offset;
        }

        private static int GetSizeInBytes(IEnumerable<TrackHeightOffsetMetadataItem> items)
        {
            return Size + items.Sum(s => TrackHeightOffsetMetadataItem.GetByteCount(s));
        }

        #endregion
    }
}
