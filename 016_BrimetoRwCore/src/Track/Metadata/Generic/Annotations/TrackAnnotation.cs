/*
 * Defines annotations placed along a run at local station positions, plus a metadata container
 * that serializes a list of them. Each annotation is written as the bytes 'A','n','n', a one-byte
 * type, an int custom-data size and then type-specific data. TrackAnnotation.Read checks that
 * header and dispatches on the type to the point or image reader; any other type is kept as raw
 * bytes in UnknownTrackAnnotation and written back unchanged. Point and image annotations share
 * one payload layout: a double station, a UTF-8 string, a zero byte and a second UTF-8 string.
 * TrackAnnotationMetadata writes a count followed by the annotations and checks that each one
 * fills exactly the size it reported.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Brimeto.Rw.Core.Serialization;
using JetBrains.Annotations;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.Annotations
{

    /// <summary>
    /// Track event
    /// </summary>
    public abstract class TrackAnnotation : IEquatable<TrackAnnotation>
    {
        /// <summary>
        /// Writes the type specific data to a byte array buffer at a specified offset
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="offset">Offset</param>
        /// <returns>New offset</returns>
        protected abstract int WriteCustomData([NotNull]byte[] buffer, int offset);

        /// <summary>
        /// Gets the cumulative size of all the type-specific fields in bytes
        /// </summary>
        /// <returns>The size in bytes.</returns>
        protected abstract int GetSizeInBytesOfCustomData();

        /// <summary>
        /// Creates a copy of the event instance
        /// </summary>
        /// <returns>A copy.</returns>
        [NotNull]
        // ReSharper disable once UnusedMember.Global
        protected internal abstract TrackAnnotation Copy();

        protected TrackAnnotation(TrackAnnotationType type)
        {
            Type = type;
        }

        /// <summary>
        /// Gets the <see cref="TrackAnnotationType"/> of this instance
        /// </summary>
        public TrackAnnotationType Type { get; }

        /// <summary>
        /// Gets the cumulative size of the serialized form of this instance in bytes.
        /// </summary>
        /// <returns>The size in bytes.</returns> 
        internal int GetSizeInBytes()
        {
            // FourCC header (3), type id (1), custom data size (4) => 8 bytes
            const int contentHeaderSize = 8;
            return contentHeaderSize + GetSizeInBytesOfCustomData();
        }

        /// <summary>
        /// Serializes this instance at the specified <paramref name="offset"/> to a byte buffer.
        /// </summary>
        /// <returns>New offset (exclusive).</returns>
        internal int Write(byte[] buffer, int offset)
        {
            // The size is taken before writing so the prefix describes the payload that
            // WriteCustomData then emits. The two overrides must agree, and
            // TrackAnnotationMetadata checks that they do.
            var customDataSize = GetSizeInBytesOfCustomData();
            buffer[offset++] = (byte)'A';
            buffer[offset++] = (byte)'n';
            buffer[offset++] = (byte)'n';
            // Only a type value from 0 to 255 survives this one-byte cast unchanged.
            buffer[offset++] = (byte)Type;
            offset = ByteConverter.Write(buffer, offset, customDataSize);
            offset = WriteCustomData(buffer, offset);
            return offset;
        }

        /// <summary>
        /// De-serializes a buffer to the instance.
        /// </summary>
        /// <remarks>
        /// Returns an unknown track annotation if the annotation type is not known, unless the
        /// content of the instance is actually not valid (like not containing the 'Ann' fourcc).
        /// </remarks>
        /// <param name="buffer">The byte buffer.</param>
        /// <param name="offset">The offset to start the de-serialization from.</param>
        /// <param name="annotation">The resulting track annotation instance.</param>
        /// <returns>The new offset at the first byte after the consumed content.</returns>
        internal static int Read(
            [NotNull]byte[] buffer,
            int offset,
            out TrackAnnotation annotation)
        {
            // A mismatch in any of the three marker bytes means the offset is not at an annotation
            // header, and reading stops with a SerializationException.
            if (buffer[offset++] != 'A' || buffer[offset++] != 'n' || buffer[offset++] != 'n')
            {
                throw new SerializationException();
            }

            var type = (TrackAnnotationType)buffer[offset++];
            offset = ByteConverter.Read(buffer, offset, out int customSize);
            // The declared payload must fit in what remains. With 10 bytes left, a size of 12
            // throws here before any type-specific reader runs.
            if (customSize < 0 || customSize > buffer.Length - offset)
            {
                throw new SerializationException();
            }

            switch (type)
            {
                case TrackAnnotationType.Point:
                    // The type-specific readers consume exactly customSize bytes, so the returned
                    // offset lands on the next annotation.
                    return TrackPointAnnotation.ReadCustomData(buffer, offset, type, customSize, out annotation);

                case TrackAnnotationType.LeftRailImage:
                case TrackAnnotationType.RightRailImage:
                case TrackAnnotationType.CameraManualPhoto:
                case TrackAnnotationType.CameraAutomaticPhoto:
                    return TrackImageAnnotation.ReadCustomData(buffer, offset, type, customSize, out annotation);

                default:
                    // A type without a reader keeps its payload verbatim and the offset skips past
                    // it, so such annotations are neither lost nor misread and later annotations
                    // still parse.
                    var customData = new byte[customSize];
                    Array.Copy(buffer, offset, customData, 0, customSize);
                    annotation = new UnknownTrackAnnotation(type, customData);
                    return offset + customSize;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return GetType().Name;
        }

        #region Equality

        public abstract bool Equals(TrackAnnotation other);

        #endregion
    }

    public sealed class TrackAnnotationMetadata : GenericMetadata
    {
        private const int Version = 1;

        /// <summary>
        /// GetSize runs first in the base call and returns -1 for null, so the check below is what
        /// rejects a null list. The list is copied into a new array, so later changes to the list
        /// do not reach this instance.
        /// </summary>
        public TrackAnnotationMetadata([ItemNotNull, NotNull] System.Collections.Generic.IList<TrackAnnotation> annotations)
            : base(GetSize(annotations), GenericMetadataType.Annotations, Version)
        {
            if (annotations == null)
            {
                throw new ArgumentNullException(nameof(annotations));
            }

            Annotations = annotations.ToArray();
        }

        [NotNull, ItemNotNull] 
        public TrackAnnotation[] Annotations { get; }

        #region Overrides of GenericMetadataItem

        internal override bool SupportsLocalChainageTransform => true;

        public override bool Equals(GenericMetadata other)
        {
            // SequenceEqual calls each annotation's Equals in order, so the same annotations in a
            // different order do not match.
            return other is TrackAnnotationMetadata data
                   && Annotations.SequenceEqual(data.Annotations);
        }

        internal override void ModifyLocalChainage(Func<double, double> localChainageTransform)
        {
            if (Annotations == null)
            {
                return;
            }

            for (var i = 0; i < Annotations.Length; i++)
            {
                // Each element is replaced in place with a rebuilt annotation rather than changed,
                // since annotations expose no setters.
                Annotations[i] = ModifyLocalChainage(Annotations[i], localChainageTransform);
            }
        }

        [NotNull]
        private static TrackAnnotation ModifyLocalChainage([NotNull] TrackAnnotation item, 
            [NotNull] Func<double, double> localChainageTransform)
        {
            // Only point annotations can be moved: the new station is the transformed old one, and
            // name and code are kept. A non-finite result makes the constructor throw
            // ArgumentOutOfRangeException.
            if (item is TrackPointAnnotation data)
            {
                return new TrackPointAnnotation(localChainageTransform(data.LocalStation), data.Name, data.Code);
            }

            // Image and unknown annotations end the whole transform here, and elements earlier in
            // the array have already been replaced by then.
            throw new NotSupportedException(item.Type.ToString());
        }

        internal override GenericMetadata Clone()
        {
            var count = Annotations.Length;
            var copy = new TrackAnnotation[count];
            for (var i = 0; i < count; i++)
            {
                // Each annotation supplies its own copy, so the clone shares no annotation objects
                // or payload arrays with this instance.
                copy[i] = Annotations[i].Copy();
            }

            return new TrackAnnotationMetadata(copy);
        }

        #endregion

        #region IO
        
        /// <inheritdoc />
        protected override int WriteCustomData([NotNull]byte[] buffer, int offset)
        {
            var count = Annotations.Length;
            offset = ByteConverter.Write(buffer, offset, count);
            foreach (var item in Annotations)
            {
                // The expected end comes from the reported size before writing. If an annotation
                // writes more or fewer bytes, the mismatch throws instead of shifting everything
                // after it.
                var nextOffset = offset + item.GetSizeInBytes();
                offset = item.Write(buffer, offset);
                if (offset != nextOffset)
                {
                    throw new SerializationException();
                }
            }
            return offset;
        }

        [NotNull]
        internal static int Read(
            int typeVersion,
            [NotNull]byte[] buffer,
            int offset,
            out GenericMetadata meta)
        {
            // Unlike the other metadata readers, this one rejects every version except exactly
            // this one, older versions included.
            if (typeVersion != Version)
            {
                throw new NotSupportedException();
            }
            
            // Example for the bound below: with 40 bytes remaining after the count, a count of 5
            // passes and 6 throws.
            offset = ByteConverter.Read(buffer, offset, out int count);
            // each annotation has at least its 8 byte content header
            if (count < 0 || count > (buffer.Length - offset) / 8)
            {
                throw new SerializationException();
            }

            var annotations = new TrackAnnotation[count];
            for (var i = 0; i < count; i++)
            {
                // Each call returns the offset just past one annotation, so entries must lie back
                // to back with no padding.
                offset = TrackAnnotation.Read(buffer, offset, out annotations[i]);
            }
            meta = new TrackAnnotationMetadata(annotations);
            return offset;
        }

        #endregion

        #region Serialization
        
        private static int GetSize(System.Collections.Generic.IList<TrackAnnotation> annotations)
        {
            if (annotations == null)
            {
                return -1;
            }

            // Example: one point annotation named "tank" with an empty code takes 8 + 8 + 4 + 1 +
            // 0 = 21 bytes, so the container totals 16 + 21 = 37.
            return 16 + annotations.Sum(s => s.GetSizeInBytes());
        }

        #endregion
    }

    /// <summary>
    /// Camera shot taken event
    /// </summary>
    public sealed class TrackImageAnnotation : TrackAnnotation
    {
        /// <summary>
        /// Marks the end of the file name inside the payload; the reader splits at the first zero
        /// byte it finds.
        /// </summary>
        private const byte StringSeparator = 0;

        /// <summary>
        /// automatic selects CameraAutomaticPhoto, otherwise CameraManualPhoto; the flag is kept
        /// only through that type.
        /// </summary>
        public TrackImageAnnotation(double localStation, string imgFileName, bool automatic, string code)
            : this(automatic ? TrackAnnotationType.CameraAutomaticPhoto : TrackAnnotationType.CameraManualPhoto, 
                localStation, imgFileName, code)
        {
        }

        public TrackImageAnnotation(
            TrackAnnotationType annotationType, double localStation,
            [NotNull] string imgFileName, [CanBeNull] string code)
            : base(annotationType)
        {
            // Non-finite stations are rejected, so every stored station is a finite number.
            if (double.IsNaN(localStation) || double.IsInfinity(localStation))
            {
                throw new ArgumentOutOfRangeException(nameof(localStation));
            }

            // A whitespace-only file name counts as missing and also raises ArgumentNullException.
            // A null code becomes empty, so a null code reads back as an equal empty string.
            if (string.IsNullOrWhiteSpace(imgFileName))
            {
                throw new ArgumentNullException(nameof(imgFileName));
            }

            LocalStation = localStation;
            ImageFileName = imgFileName;
            Code = code ?? string.Empty;
        }

        /// <summary>
        /// 0-based run-local station that the point used for annotating the track
        /// </summary>
        public double LocalStation { get; }

        /// <summary>Image file name</summary>
        [NotNull]
        public string ImageFileName { get; }

        /// <summary>
        /// ETS method used for surveying the original point (APP etc.)
        /// or other such code
        /// </summary>
        [NotNull]
        public string Code { get; }
        #region Serialization

        [NotNull]
        internal static int ReadCustomData(
            [NotNull] byte[] buffer,
            int offset,
            TrackAnnotationType annotationType,
            int customSize,
            [NotNull] out TrackAnnotation annotation)
        {
            // The payload must hold at least the 8-byte station; whatever follows it is the string
            // area.
            if (customSize < sizeof(double))
            {
                throw new SerializationException();
            }

            offset = ByteConverter.Read(buffer, offset, out double localStation);
            var nameCodeSize = customSize - sizeof(double); // actual string data (+1 for the \0 char)
            // IndexOf searches only the string area and returns an absolute index, so subtracting
            // offset gives the separator position within the area, or a negative value when none
            // is found. Example: file name "a.jpg" and code "X" give a 7-byte area with the
            // separator at 5, so the name is bytes 0 to 4 and the code is byte 6.
            var separator = System.Array.IndexOf(buffer, StringSeparator, offset, nameCodeSize) - offset;
            string imgFileName, code;
            if (separator >= 0)
            {
                imgFileName = Enc.GetString(buffer, offset, separator);
                code = Enc.GetString(buffer, offset + separator + 1, nameCodeSize - separator - 1);
            }
            else
            {
                // Without a separator the whole area is taken as the file name and the code is
                // empty.
                imgFileName = Enc.GetString(buffer, offset, nameCodeSize);
                code = string.Empty;
            }

            offset += nameCodeSize;
            // The constructor validates again, so a payload with an empty file name throws
            // ArgumentNullException and a non-finite station throws ArgumentOutOfRangeException.
            annotation = new TrackImageAnnotation(annotationType, localStation, imgFileName, code);
            return offset;
        }

        /// <inheritdoc />
        protected override int WriteCustomData([NotNull] byte[] buffer, int offset)
        {
            // Name + null separator + Code size
            offset = ByteConverter.Write(buffer, offset, LocalStation);
            // GetBytes returns the number of bytes written, which moves offset past the encoded
            // name. The buffer must already be large enough, as sized from
            // GetSizeInBytesOfCustomData.
            offset += Enc.GetBytes(ImageFileName, 0, ImageFileName.Length, buffer, offset);
            buffer[offset++] = StringSeparator;
            offset += Enc.GetBytes(Code, 0, Code.Length, buffer, offset);
            return offset;
        }

        /// <inheritdoc />
        protected override int GetSizeInBytesOfCustomData()
        {
            // Local station + Name + null separator + Code size
            return sizeof(double) + Enc.GetByteCount(ImageFileName) +
                   sizeof(byte) + Enc.GetByteCount(Code);
        }

        #endregion

        # region Equality and cloning
        
        /// <inheritdoc />
        [NotNull] // ReSharper disable once UnusedMember.Global
        protected internal override TrackAnnotation Copy()
        {
            return new TrackImageAnnotation(Type, LocalStation, ImageFileName, Code);
        }

        public override bool Equals(TrackAnnotation other)
        {
            // Comparing Type means a manual and an automatic photo never compare equal, even with
            // identical station, file name and code.
            if (other == null || other.Type != Type || !(other is TrackImageAnnotation o))
            {
                return false;
            }

            // The string comparisons are ordinal and case-sensitive.
            return LocalStation.Equals(o.LocalStation) && ImageFileName.Equals(o.ImageFileName) && Code.Equals(o.Code);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // For example: "47.2 'IMG_3950.jpg' CameraManualPhoto"
            var invariant = System.Globalization.NumberFormatInfo.InvariantInfo;
            return string.IsNullOrEmpty(Code)
                   // ReSharper disable once RedundantStringFormatCall
                ? string.Format(invariant, "{0:0.0##} '{1}' {2}", LocalStation, ImageFileName, Type)
                : string.Format(invariant, "{0:0.0##} '{1}' ({2}) {3}", LocalStation, ImageFileName, Code, Type);
        }

        #endregion

        /// <summary>
        /// One UTF-8 encoding serves sizing, writing and reading, so the counted bytes match the
        /// written bytes.
        /// </summary>
        private static readonly System.Text.Encoding Enc = System.Text.Encoding.UTF8;
    }

    /// <summary>
    /// User input point annotation event
    /// </summary>
    public sealed class TrackPointAnnotation : TrackAnnotation
    {
        private const byte StringSeparator = 0;

        public TrackPointAnnotation(double localStation, string name, string code)
            : this(TrackAnnotationType.Point, localStation, name, code)
        {
        }

        private TrackPointAnnotation(
            TrackAnnotationType annotationType, double localStation, 
            [NotNull] string name, [CanBeNull] string code)
            : base(annotationType)
        {
            if (double.IsNaN(localStation) || double.IsInfinity(localStation))
            {
                throw new ArgumentOutOfRangeException(nameof(localStation));
            }

            // Either name or code may be empty, but not both: an empty name with code "X" is
            // accepted. When both are blank the exception names the name parameter.
            if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentNullException(nameof(name));
            }

            LocalStation = localStation;
            Name = name ?? string.Empty;
            Code = code ?? string.Empty;
        }

        /// <summary>
        /// 0-based run-local station that the point used for annotating the track
        /// </summary>
        public double LocalStation { get; }

        /// <summary>
        /// Manual point name (like 'tank')
        /// </summary>
        [NotNull] public string Name { get; }

        /// <summary>
        /// ETS method used for surveying the original point (APP etc.)
        /// or other such code
        /// </summary>
        [NotNull]
        public string Code { get; }

        #region Serialization

        [NotNull]
        internal static int ReadCustomData(
            [NotNull] byte[] buffer,
            int offset,
            TrackAnnotationType annotationType,
            int customSize, 
            [NotNull] out TrackAnnotation annotation)
        {
            if (customSize < sizeof(double))
            {
                throw new SerializationException();
            }

            offset = ByteConverter.Read(buffer, offset, out double localStation);
            var nameCodeSize = customSize - sizeof(double); // actual string data (+1 for the \0 char)
            // Same split as for image annotations: the first zero byte in the string area
            // separates name from code, and without one the whole area is the name.
            var separator = System.Array.IndexOf(buffer, StringSeparator, offset, nameCodeSize) - offset;
            string name, code;
            if (separator >= 0)
            {
                name = Enc.GetString(buffer, offset, separator);
                code = Enc.GetString(buffer, offset + separator + 1, nameCodeSize - separator - 1);
            }
            else
            {
                name = Enc.GetString(buffer, offset, nameCodeSize);
                code = string.Empty;
            }

            offset += nameCodeSize;
            // A payload whose name and code are both empty makes the constructor throw here.
            annotation = new TrackPointAnnotation(annotationType, localStation, name, code);
            return offset;
        }
        
        /// <inheritdoc />
        protected override int WriteCustomData([NotNull] byte[] buffer, int offset)
        {
            // Name + null separator + Code size
            offset = ByteConverter.Write(buffer, offset, LocalStation);
            offset += Enc.GetBytes(Name, 0, Name.Length, buffer, offset);
            buffer[offset++] = StringSeparator;
            offset += Enc.GetBytes(Code, 0, Code.Length, buffer, offset);
            return offset;
        }

        /// <inheritdoc />
        protected override int GetSizeInBytesOfCustomData()
        {
            // Local station + Name + null separator + Code size
            return sizeof(double) + Enc.GetByteCount(Name) + 
                   sizeof(byte) + Enc.GetByteCount(Code);
        }

        #endregion

        #region Equality and cloning
        
        /// <inheritdoc />
        // ReSharper disable once UnusedMember.Global
        [NotNull] protected internal override TrackAnnotation Copy()
        {
            // Passing Type through the private constructor keeps the annotation type and validates
            // the values again.
            return new TrackPointAnnotation(Type, LocalStation, Name, Code);
        }

        public override bool Equals(TrackAnnotation other)
        {
            // A matching Type and a TrackPointAnnotation instance are both required before
            // station, name and code are compared ordinally.
            if (other == null || other.Type != Type || !(other is TrackPointAnnotation o))
            {
                return false;
            }

            return LocalStation.Equals(o.LocalStation) && Name.Equals(o.Name) && Code.Equals(o.Code);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // For example: "47.2 'tank' (tank_group)" or "3.2 'point102'" 
            var invariant = System.Globalization.NumberFormatInfo.InvariantInfo;
            return string.IsNullOrEmpty(Code) 
                   // ReSharper disable once RedundantStringFormatCall
                ? string.Format(invariant, "{0:0.0##} '{1}'", LocalStation, Name)
                : string.Format(invariant, "{0:0.0##} '{1}' ({2})", LocalStation, Name, Code);
        }

        #endregion

        private static readonly System.Text.Encoding Enc = System.Text.Encoding.UTF8;
    }

    
    /// <summary>
    /// Keeps the payload of an annotation whose type has no reader, so it can be written back
    /// unchanged.
    /// </summary>
    internal sealed class UnknownTrackAnnotation : TrackAnnotation
    {
        [NotNull]
        private readonly byte[] _customData;

        public UnknownTrackAnnotation(TrackAnnotationType type, [NotNull] byte[] customData)
            : base(type)
        {
            // The array is kept by reference; Copy is what duplicates it.
            _customData = customData;
        }


        #region Serialization

        /// <inheritdoc />
        [NotNull]
        protected override int WriteCustomData([NotNull] byte[] buffer, int offset)
        {
            // Writes the stored payload verbatim, so the bytes written always equal the array
            // length reported as its size.
            var count = _customData.Length;
            Array.Copy(_customData, 0, buffer, offset, count);
            return offset + count;
        }

        /// <inheritdoc />
        protected override int GetSizeInBytesOfCustomData() => _customData.Length;

        #endregion

        #region Equality and cloning
       
        /// <inheritdoc />
        [NotNull] // ReSharper disable once UnusedMember.Global
        protected internal override TrackAnnotation Copy()
        {
            var copy = (byte[])_customData.Clone();
            return new UnknownTrackAnnotation(Type, copy);
        }

        public override bool Equals(TrackAnnotation other)
        {
            // Compares the stored payload bytes one by one, in order.
            return other is UnknownTrackAnnotation o && o.Type == Type && _customData.SequenceEqual(o._customData);
        }
        
        #endregion
    }

}
