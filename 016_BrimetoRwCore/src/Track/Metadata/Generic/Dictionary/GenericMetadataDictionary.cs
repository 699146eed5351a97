/*
 * Holds a read-only map from GenericMetadataDictionaryContent keys to string values, and answers
 * every dictionary lookup by forwarding it to that wrapped map. An instance is never changed after
 * it is built. CopyAndExtend builds a new Dictionary and a new object, and the base constructor
 * then recomputes the size through CalculateSizeInBytes. WriteCustomData and Read form a matched
 * pair: an int count, then an int key followed by the string value for each entry. Entries are
 * written in key order, so the same content always yields the same bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Brimeto.Rw.Core.Serialization;
using JetBrains.Annotations;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.Dictionary
{
    internal sealed class GenericMetadataDictionary :
        GenericMetadata,
        IReadOnlyDictionary<GenericMetadataDictionaryContent, string>
    {
        /// <summary>
        /// Read rejects any stored version greater than this value, so payloads written with this
        /// or an older version stay readable.
        /// </summary>
        private const int Version = 1;

        [NotNull]
        private readonly IReadOnlyDictionary<GenericMetadataDictionaryContent, string> _data;

        [NotNull]
        public static GenericMetadataDictionary Initialize([NotNull] GenericMetadataDictionaryContent key, [CanBeNull] string value)
        {
            return new GenericMetadataDictionary(
                new Dictionary<GenericMetadataDictionaryContent, string> {{key, value}});
        }

        public GenericMetadataDictionary([NotNull] IReadOnlyDictionary<GenericMetadataDictionaryContent, string> data)
            : base(CalculateSizeInBytes(data), GenericMetadataType.StringDictionary, Version)
        {
            // CalculateSizeInBytes has already run in the base call and accepts null, so a null
            // map is rejected here.
            _data = data ?? throw new ArgumentNullException(nameof(data));
        }

        [NotNull]
        internal GenericMetadataDictionary CopyAndExtend(
            [NotNull] GenericMetadataDictionaryContent key,
            [CanBeNull] string value)
        {
            // Copies into a new Dictionary so neither this instance nor its wrapped map changes.
            // The indexer assignment overwrites an existing key rather than throwing: extending
            // {A:"x"} with A:"y" yields {A:"y"}.
            var data = _data.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            data[key] = value;
            return new GenericMetadataDictionary(data);
        }

        private static int CalculateSizeInBytes([CanBeNull] IReadOnlyDictionary<GenericMetadataDictionaryContent, string> data)
        {
            // Each entry costs a 4-byte key plus the serialized string. For two values the result
            // is 16 + 2 * 4 plus the sizes of both strings.
            const int headerSize = 16;
            // ReSharper disable once MergeConditionalExpression
            int dictionarySize = data == null ? 0 : data.Values.Sum(value => sizeof(int) + ByteConverter.SizeOf(value));
            return headerSize + dictionarySize;
        }

        protected override int WriteCustomData(byte[] buffer, int offset)
        {
            var dict = _data;
            offset = ByteConverter.Write(buffer, offset, dict.Count);
            // Ordering by key makes the output independent of how the wrapped map enumerates, so
            // equal dictionaries serialize to identical bytes.
            foreach (var item in dict.OrderBy(o => o.Key))
            {
                offset = ByteConverter.Write(buffer, offset, (int)item.Key);
                offset = ByteConverter.Write(buffer, offset, item.Value);
            }
            return offset;
        }
        
        [NotNull]
        internal static int Read(
            int typeVersion,
            [NotNull] byte[] buffer,
            int offset,
            out GenericMetadata item)
        {
            if (typeVersion > Version)
            {
                throw new NotSupportedException(typeVersion.ToString());
            }

            offset = ByteConverter.Read(buffer, offset, out int dictCount);
            // Every entry needs at least its 4-byte key, so the count cannot exceed the remaining
            // bytes divided by four. With 20 bytes left at most 5 entries pass, and a negative or
            // larger count is rejected before anything is allocated.
            if (dictCount < 0 || dictCount > (buffer.Length - offset) / sizeof(int))
            {
                throw new SerializationException();
            }

            var dict = new Dictionary<GenericMetadataDictionaryContent, string>(dictCount);
            for (var i = 0; i < dictCount; i++)
            {
                offset = ByteConverter.Read(buffer, offset, out int key);
                offset = ByteConverter.Read(buffer, offset, out string value);
                // Add throws if the same key appears twice in the data.
                dict.Add((GenericMetadataDictionaryContent)key, value);
            }
            item = new GenericMetadataDictionary(dict);
            return offset;
        }

        #region Overrides of GenericMetadataItem

        internal override bool SupportsLocalChainageTransform => true;

        /// <summary>
        /// The entries are plain strings with no station values, so a local chainage transform
        /// leaves them as they are.
        /// </summary>
        internal override void ModifyLocalChainage(Func<double, double> localChainageTransform)
        {
            // nothing to do
        }

        /// <summary>
        /// Two dictionaries match when they hold the same number of entries and each key of this
        /// one maps, in the other, to an ordinally equal string. A null value matches only a null
        /// value.
        /// </summary>
        public override bool Equals(GenericMetadata other)
        {
            if (!(other is GenericMetadataDictionary dict))
            {
                return false;
            }

            // because of the immutable implementation, the sizes must be the same
            if (dict.Count != Count)
            {
                return false;
            }

            // compare each key value pair
            foreach (var kvp in _data)
            {
                if (!dict.TryGetValue(kvp.Key, out string value) || !string.Equals(kvp.Value, value))
                {
                    return false;
                }
            }

            return true;
        }

        internal override GenericMetadata Clone()
        {
            // The clone wraps the very same map instance, so both objects see identical entries.
            return new GenericMetadataDictionary(_data);
        }

        #endregion

        #region Implementation of IReadOnlyDictionary<GenericMetadataDictionaryContent,string>

        public int Count => _data.Count;

        public IEnumerable<GenericMetadataDictionaryContent> Keys => _data.Keys;
        public IEnumerable<string> Values => _data.Values;

        public string this[GenericMetadataDictionaryContent key] => _data[key];

        public bool ContainsKey(GenericMetadataDictionaryContent key) => _data.ContainsKey(key);

        public bool TryGetValue(GenericMetadataDictionaryContent key, out string value) => _data.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<GenericMetadataDictionaryContent, string>> GetEnumerator() => _data.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)_data).GetEnumerator();

        #endregion
    }
}
