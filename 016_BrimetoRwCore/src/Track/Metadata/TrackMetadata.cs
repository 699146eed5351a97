/*
 * Holds a track's position-based items and interval items, plus a list of generic extension
 * records. The public constructor and the transforming constructor sort the first two lists, and
 * Reverse re-sorts them in place after rewriting every position. The radius lookups choose the
 * longest interval element that covers a position. ToBytes and FromBytes must keep the same order:
 * two counts, then chainage items, then interval items, and from format version 3 on a generic
 * count and the generic items. After reading, each vertical element is linked to the next one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.Generic;
using Brimeto.Rw.Core.Track.Metadata.Generic.ChainageScalePoints;
using Brimeto.Rw.Core.Track.Metadata.Generic.Dictionary;
using Brimeto.Rw.Core.Track.Metadata.Generic.ExtensionV1;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track.Metadata.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata
{
	public class TrackMetadata
	{
		/// <summary>
		/// Kept ordered by the items' own comparison, so lookups and serialized output follow that
		/// order.
		/// </summary>
		private readonly List<ChainageMetadataItemBase> _chainageItems;
		private readonly List<IntervalMetadataItemBase> _intervalItems;
		/// <summary>
		/// Generic records are never sorted and keep their insertion order.
		/// </summary>
		private readonly List<GenericMetadata> _genericItems;

		/// <summary>
		/// Leaves all three lists empty; Empty and FromBytes start from this state.
		/// </summary>
		private TrackMetadata()
		{
			_chainageItems = new List<ChainageMetadataItemBase>();
			_intervalItems = new List<IntervalMetadataItemBase>();
			_genericItems = new List<GenericMetadata>();
		}

		public TrackMetadata(IEnumerable<ChainageMetadataItemBase> chainageItems, IEnumerable<IntervalMetadataItemBase> intervalItems, IEnumerable<GenericMetadata> genericItems) : this()
		{
			// OrderBy is a stable sort, so items that compare equal keep their input order.
			_chainageItems.AddRange(chainageItems.OrderBy(o => o));
			_intervalItems.AddRange(intervalItems.OrderBy(o => o));
			_genericItems.AddRange(genericItems);
		}

		/// <summary>
		/// Works on clones, so the source metadata's items are not changed.
		/// </summary>
		public TrackMetadata(TrackMetadata old, Func<double, double> localChainageTransform) : this()
		{
			if (old == null) throw new ArgumentNullException(nameof(old));
			// Setting the capacity first avoids regrowing the list while the clones are added.
			_chainageItems.Capacity = old._chainageItems.Count;
			foreach (var item in old._chainageItems.Select(s => s.Clone()))
			{
				item.ModifyLocalChainage(localChainageTransform);
				_chainageItems.Add(item);
			}
			_intervalItems.Capacity = old._intervalItems.Count;
			foreach (var item in old._intervalItems.Select(s => s.Clone()))
			{
				item.ModifyLocalChainage(localChainageTransform);
				_intervalItems.Add(item);
			}
			_genericItems.Capacity = old._genericItems.Count;
			foreach (var item in old._genericItems.Select(s => s.Clone()))
			{
				// Generic records that do not support the transform are copied with their
				// positions unchanged.
				if (item.SupportsLocalChainageTransform)
					item.ModifyLocalChainage(localChainageTransform);

				_genericItems.Add(item);
			}
			// A decreasing transform reverses the order, so a sort is needed here. For example, x
			// => 100 - x turns items at 10 and 20 into items at 90 and 80.
			StableSortAllItems();
		}

		/// <summary>
		/// Returns a new instance on each access, so changes to one Empty result never show up in
		/// another.
		/// </summary>
		public static TrackMetadata Empty => new TrackMetadata();

		public void Add(GenericMetadata genericEntry)
		{
			if (genericEntry == null) throw new ArgumentNullException(nameof(genericEntry));

			var type = genericEntry.Type;
			var objType = genericEntry.GetType();
			// Rejects the entry if any existing record matches either its Type value or its
			// runtime class; one match is enough to throw.
			if (GenericItems.FirstOrDefault(f => (f.Type == type) || (f.GetType() == objType)) != null)
				throw new InvalidOperationException("duplicate");

			_genericItems.Add(genericEntry);
		}
		public void Add(GenericMetadataDictionaryContent key, string value)
		{
			// Only the first dictionary record is used. CopyAndExtend returns a new record, which
			// replaces the old one at the same index so the list order is kept.
			var index = _genericItems.FindIndex((GenericMetadata x) => x is GenericMetadataDictionary);
			if (index < 0)
			{
				var appDicItem = GenericMetadataDictionary.Initialize(key, value);
				_genericItems.Add(appDicItem);
			}
			else
			{
				// We need to extend the existing entry
				var dicItem = (GenericMetadataDictionary) _genericItems[index];
				dicItem = dicItem.CopyAndExtend(key, value);
				_genericItems[index] = dicItem;
			}
		}

		public IEnumerable<TrackMainPoint> MainPoints => _chainageItems.OfType<TrackMainPoint>();
		public IEnumerable<VerticalIntersectionPoint> VerticalIntersectionPoints => _chainageItems.OfType<VerticalIntersectionPoint>();
		public IEnumerable<VerticalTrackElement> VerticalElements => _intervalItems.OfType<VerticalTrackElement>();
		public IEnumerable<HorizontalTrackElement> HorizontalElements => _intervalItems.OfType<HorizontalTrackElement>();
		public IEnumerable<CantTrackElement> CantElements => _intervalItems.OfType<CantTrackElement>();
		public IEnumerable<GaugeExtensionElement> GaugeExtensionElements => _intervalItems.OfType<GaugeExtensionElement>();
		public IEnumerable<PrecamberElement> PrecamberElements => _intervalItems.OfType<PrecamberElement>();

		public IEnumerable<ITrackChainageMetadataItem> ChainageItems => _chainageItems;
		public IEnumerable<ITrackIntervalMetadataItem> IntervalItems => _intervalItems;
		public IEnumerable<GenericMetadata> GenericItems => _genericItems;

		/// <summary>
		/// Generic records are not counted here; a track that holds only generic records reports
		/// false.
		/// </summary>
		public bool HasMetadata => _chainageItems.Count > 0 || _intervalItems.Count > 0;
		internal bool HasGenericMetadata => _genericItems.Count > 0;

		public bool TryInterpolateHorizontalRadius(double localChainage, out double radius)
		{
			// Where elements overlap, the longest one wins; on equal lengths the stable orderby
			// keeps list order. The method also returns false for element types other than
			// Straight, Left or Right.
			var element = (from w in HorizontalElements where w.Contains(localChainage) orderby w.Length descending select w).FirstOrDefault();
			if (element == null)
			{
				radius = double.NaN;
				return false;
			}
			switch (element.Type)
			{
				case HorizontalTrackElementType.Straight:
				case HorizontalTrackElementType.Left:
				case HorizontalTrackElementType.Right:

					radius = element.InterpolateHorizontalRadius(localChainage);
					return true;
				default:
					radius = double.NaN;
					return false;
			}
		}

		public bool TryGetVerticalRadius(double localChainage, out double radius)
		{
			// Uses the same rule as the horizontal lookup: the longest covering element wins, and
			// NaN with false is returned when no element covers the position.
			var element = (from w in VerticalElements where w.Contains(localChainage) orderby w.Length descending select w).FirstOrDefault();
			if (element == null)
			{
				radius = double.NaN;
				return false;
			}
			radius = element.VerticalRadiusAt(localChainage);
			return true;
		}

		public bool TryGetGenericMetadata<T>(out T item) where T : GenericMetadata
		{
			// OfType also matches subclasses of T, and the first one in insertion order is
			// returned.
			item = GenericItems.OfType<T>().FirstOrDefault();
			return item != null;
		}

		public bool TryGetGenericValue(GenericMetadataDictionaryContent key, out string value)
		{
			var dictItem = GenericItems.OfType<GenericMetadataDictionary>().FirstOrDefault();
			if (dictItem != null)
				return dictItem.TryGetValue(key, out value);
			value = null;
			return false;
		}

		internal void Reverse(double localMin, double localMax)
		{
			// Mirrors a position within the range. With min 0 and max 100, position 30 becomes 70,
			// and the two ends swap. Unlike the transforming constructor, this changes the items
			// in place.
			Func<double, double> reverse = (local) => localMin + (localMax - local);
			foreach (var item in _chainageItems)
				item.ModifyLocalChainage(reverse);

			foreach (var item in _intervalItems)
				item.ModifyLocalChainage(reverse);

			foreach (var item in _genericItems.Where(w => w.SupportsLocalChainageTransform))
				item.ModifyLocalChainage(reverse);

			StableSortAllItems();
		}

		private void StableSortAllItems()
		{
			StableSort(_chainageItems);
			StableSort(_intervalItems);
		}
		/// <summary>
		/// Refills the same list from a stable OrderBy copy. List.Sort is not stable and could swap
		/// items that compare equal.
		/// </summary>
		private static void StableSort<T>(List<T> list) where T : IComparable<T>
		{
			var listCopyOrdered = list.OrderBy(o => o).ToList();
			list.Clear();
			list.AddRange(listCopyOrdered);
		}


		internal void EnsureChainageLineMetadataIsStored(double[] chainageLinePreciseKnotStations)
		{
			// The extension record holds three arrays. This call replaces only the chainage-line
			// knot stations and keeps the other two arrays from the existing record. When no
			// record exists, it uses empty arrays for the other two. The record is rebuilt rather
			// than changed.
			var index = _genericItems.FindIndex((GenericMetadata f) => f is BSplineTrackExtensionDataV1);
			if (index < 0)
			{
				var meta = new BSplineTrackExtensionDataV1(chainageLinePreciseKnotStations, new double[] { }, new double[] { });
				_genericItems.Add(meta);
			}
			else
			{
				var d = (BSplineTrackExtensionDataV1)_genericItems[index];
				_genericItems[index] = new BSplineTrackExtensionDataV1(chainageLinePreciseKnotStations, d.LocalTrackPreciseKnotStations, d.LocalTrackCantOffsets);
			}
		}
		internal void EnsureChainageLineMetadataIsStored(ChainageScalePointsMetadata meta)
		{
			// Replaces any existing scale-point record as a whole instead of merging with it.
			var index = _genericItems.FindIndex(f => f is ChainageScalePointsMetadata);
			if (index < 0)
			{
				_genericItems.Add(meta);
			}
			else
			{
				_genericItems[index] = meta;
			}
		}
		/// <summary>
		/// The counterpart of the chainage-line overload: it replaces the local knot stations and
		/// cant offsets and keeps the stored chainage-line stations.
		/// </summary>
		internal void EnsureLocalTrackMetadataIsStored(double[] preciseKnotStations, double[] cantOffsets)
		{
			var index = _genericItems.FindIndex(f => f is BSplineTrackExtensionDataV1);
			if (index < 0)
			{
				var meta = new BSplineTrackExtensionDataV1(new double[] { }, preciseKnotStations, cantOffsets);
				_genericItems.Add(meta);
			}
			else
			{
				var d = (BSplineTrackExtensionDataV1)_genericItems[index];
				_genericItems[index] = new BSplineTrackExtensionDataV1(d.ChainageLinePreciseKnotStations, preciseKnotStations, cantOffsets);
			}
		}

		internal static byte[] ToBytes(TrackMetadata metadata, byte formatVersion)
		{
			// The header is the chainage count in bytes 0 to 3 and the interval count in bytes 4
			// to 7. The capacity of 512 is only an initial size.
			var bytes = new List<byte>(512);
			int itemCount1 = metadata._chainageItems.Count;
			int itemCount2 = metadata._intervalItems.Count;
			var buffer = new byte[8];
			ByteConverter.Write(buffer, 0, itemCount1);
			ByteConverter.Write(buffer, 4, itemCount2);
			bytes.AddRange(buffer);
			foreach (var metadataItem in metadata._chainageItems)
				bytes.AddRange(metadataItem.ToBytes());

			foreach (var metadataItem in metadata._intervalItems)
				bytes.AddRange(metadataItem.ToBytes());

			// Output for versions 2 and below ends after the interval items, so generic records
			// are not written.
			if (formatVersion <= 2)
				return bytes.ToArray();

			// Generic items:
			var itemCount = metadata._genericItems.Count;
			buffer = new byte[4];
			ByteConverter.Write(buffer, 0, itemCount);
			bytes.AddRange(buffer);

			foreach (var metadataItem in metadata._genericItems)
				bytes.AddRange(metadataItem.ToBytes());

			return bytes.ToArray();
		}

		/// <summary>
		/// Returns the offset just past the last byte read, so the caller can go on reading from
		/// there. The version must match the one passed to ToBytes.
		/// </summary>
		internal static int FromBytes(byte[] buffer, int offset, byte version, out TrackMetadata metadata)
		{
			int itemCount1;
			offset = ByteConverter.Read(buffer, offset, out itemCount1);
			int itemCount2;
			offset = ByteConverter.Read(buffer, offset, out itemCount2);
			metadata = new TrackMetadata();
			// Items are added in stored order and are not re-sorted.
			for (var idx = 0; idx < itemCount1; idx++)
			{
				ChainageMetadataItemBase item;
				offset = TrackMetadataSerializer.Deserialize(buffer, offset, out item);
				metadata._chainageItems.Add(item);
			}
			for (var idx = 0; idx < itemCount2; idx++)
			{
				IntervalMetadataItemBase item;
				offset = TrackMetadataSerializer.Deserialize(buffer, offset, out item);
				metadata._intervalItems.Add(item);
			}
			// Buffers of version 2 or lower have no generic section, so the generic list stays
			// empty.
			if (version >= 3)
			{
				int itemCount;
				offset = ByteConverter.Read(buffer, offset, out itemCount);
				for (var idx = 0; idx < itemCount; idx++)
				{
					GenericMetadata item;
					offset = GenericMetadata.Read(buffer, offset, out item);
					metadata._genericItems.Add(item);
				}
			}
			// Links the vertical elements in list order. For A, B and C, this calls A.ConnectTo(B)
			// and then B.ConnectTo(C), and C is not linked to anything.
			VerticalTrackElement previous = null;
			foreach (var current in metadata.VerticalElements)
			{
				if (previous != null)
					previous.ConnectTo(current);
				previous = current;
			}
			return offset;
		}
	}
}
