/*
 * Base of the optional metadata blocks a track carries (string dictionary, height offsets, speed,
 * alignment files, annotations ...). Each block is stored as a 12-byte header - total size, type
 * and version, three Int32 values - followed by the data the subclass writes in WriteCustomData.
 * Read dispatches on the stored type to the reader of the matching subclass.
 */
using System;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track.Metadata.Generic.AlignmentFiles;
using Brimeto.Rw.Core.Track.Metadata.Generic.Annotations;
using Brimeto.Rw.Core.Track.Metadata.Generic.ChainageScalePoints;
using Brimeto.Rw.Core.Track.Metadata.Generic.Dictionary;
using Brimeto.Rw.Core.Track.Metadata.Generic.ExtensionV1;
using Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset;
using Brimeto.Rw.Core.Track.Metadata.Generic.ParallelOffset;
using Brimeto.Rw.Core.Track.Metadata.Generic.TrackSpeed;

namespace Brimeto.Rw.Core.Track.Metadata.Generic
{
    public abstract class GenericMetadata : IEquatable<GenericMetadata>
    {
        /// <summary>
        /// Size of the header in front of the custom data: total size, type and version.
        /// </summary>
        protected const int HeaderSize = 12;

        private readonly int _size;

        private readonly int _version;

        /// <param name="size">Size in bytes of the serialized block, header included</param>
        /// <param name="type">Type tag written into the header</param>
        /// <param name="version">Version of the subclass data layout</param>
        protected GenericMetadata(int size, GenericMetadataType type, int version)
        {
            _size = size;
            Type = type;
            _version = version;
        }

        public GenericMetadataType Type { get; }

        /// <summary>
        /// True if <see cref="ModifyLocalChainage"/> can move the stored local chainages.
        /// </summary>
        internal abstract bool SupportsLocalChainageTransform { get; }

        /// <summary>
        /// Maps every stored local chainage through <paramref name="localChainageTransform"/>.
        /// </summary>
        internal abstract void ModifyLocalChainage(Func<double, double> localChainageTransform);

        internal abstract GenericMetadata Clone();

        public abstract bool Equals(GenericMetadata other);

        public override bool Equals(object obj) => obj is GenericMetadata other && Equals(other);

        public override int GetHashCode() => ((int)Type * 397) ^ _version;

        /// <summary>
        /// Writes the data that follows the header and returns the offset behind it.
        /// </summary>
        protected abstract int WriteCustomData(byte[] buffer, int offset);

        public byte[] ToBytes()
        {
            var buffer = new byte[_size];
            var offset = ByteConverter.Write(buffer, 0, _size);
            offset = ByteConverter.Write(buffer, offset, (int)Type);
            offset = ByteConverter.Write(buffer, offset, _version);
            offset = WriteCustomData(buffer, offset);
            if (offset != _size)
                throw new InvalidOperationException($"{Type}: wrote {offset} bytes, expected {_size}");
            return buffer;
        }

        /// <summary>
        /// Reads one block written by <see cref="ToBytes"/> and returns the offset behind it.
        /// </summary>
        internal static int Read(byte[] buffer, int offset, out GenericMetadata item)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            var start = offset;
            offset = ByteConverter.Read(buffer, offset, out int size);
            offset = ByteConverter.Read(buffer, offset, out int type);
            offset = ByteConverter.Read(buffer, offset, out int version);
            if (size < HeaderSize || start + size > buffer.Length)
                throw new FormatException($"invalid generic metadata size {size}");

            switch ((GenericMetadataType)type)
            {
                case GenericMetadataType.StringDictionary:
                    offset = GenericMetadataDictionary.Read(version, buffer, offset, out item);
                    break;
                case GenericMetadataType.TrackHeightOffsetMetadata:
                    offset = TrackHeightOffsetMetadata.Read(version, buffer, offset, out item);
                    break;
                case GenericMetadataType.ParallelOffsetTrack:
                    offset = ParallelOffsetTrackMetadata.Read(version, buffer, offset, out item);
                    break;
                case GenericMetadataType.TrackSpeed:
                    offset = TrackSpeedMetadata.Read(version, buffer, offset, out item);
                    break;
                case GenericMetadataType.BSplineTrackExtensionDataV1:
                    offset = BSplineTrackExtensionDataV1.Read(version, buffer, offset, out item);
                    break;
                case GenericMetadataType.AlignmentFilesMetadata:
                    offset = AlignmentFilesMetadata.Read(version, buffer, offset, out item);
                    break;
                case GenericMetadataType.ChainageScalePoints:
                    offset = ChainageScalePointsMetadata.Read(version, buffer, offset, out item);
                    break;
                case GenericMetadataType.Annotations:
                    offset = TrackAnnotationMetadata.Read(version, buffer, offset, out item);
                    break;
                default:
                    throw new NotSupportedException($"unknown generic metadata type {type}");
            }

            if (offset != start + size)
                throw new FormatException($"{(GenericMetadataType)type}: read {offset - start} bytes, expected {size}");
            return offset;
        }
    }
}
