/*
 * Turns track metadata items into standalone byte records and back. Every writer allocates an
 * array sized for its fields, calls WriteSerializerTag to put the UTF-8 prefix, a per-kind format
 * version and a one-byte type indicator at offset 0, and then appends fixed-width values through
 * ByteConverter. The two public Deserialize overloads read that header and switch on the type byte
 * to a private reader. Each reader checks the version and advances the caller's offset by ref. The
 * returned offset points just past the record, so consecutive records in one buffer can be read in
 * sequence. For every version still accepted, the writer and reader of a kind must agree on field
 * order and width.
 */
using System;
using System.Text;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;

namespace Brimeto.Rw.Core.Track.Metadata.Serialization
{
	/// <summary>
	///   Provides functionality to serialize and deserialize a track metadata item into/from a binary data structure.
	/// </summary>
	internal static class TrackMetadataSerializer
	{
		#region private members

		/// <summary>
		/// The prefix bytes are computed once and passed to both ByteConverter.WriteSerializerTag
		/// and ReadSerializerTag, so writing and reading always use the same bytes.
		/// </summary>
		private const string SerializerTagPrefixStr = "TMeta";
		private static readonly byte[] SerializerTagPrefix = Encoding.UTF8.GetBytes(SerializerTagPrefixStr);

		/// <summary>
		/// Type indicators are stored in every record, so existing values must keep their meaning.
		/// Values 1 and 2 are point kinds, read by the ChainageMetadataItemBase overload. Values 3
		/// to 10 are interval kinds, read by the IntervalMetadataItemBase overload. No constant has
		/// the value 5, so a record carrying it reaches a default branch and throws.
		/// </summary>
		private const byte MainPointIndicator = 1;
		private const byte GradientPointIndicator = 2;

		private const byte HorizontalElementIndicator = 3;
		private const byte HorizontalDirChangeIndicator = 4;
		private const byte CantElementIndicator = 6;
		private const byte GaugeExtensionElementIndicator = 7;
		private const byte VerticalElementIndicator = 8;
		private const byte PrecamberElementIndicator = 9;
		private const byte PantographElementIndicator = 10;

		#endregion

		#region metadata item deserialization

		/// <summary>
		/// Reads one point record starting at offset and returns the offset just past it. The
		/// version from the tag is passed on unchanged, and each reader decides which versions it
		/// accepts. An interval indicator such as 3 is not handled here and throws
		/// NotSupportedException, so callers must pick the overload that matches the record family.
		/// </summary>
		public static int Deserialize(byte[] buffer, int offset, out ChainageMetadataItemBase item)
		{
			byte version;
			offset = ByteConverter.ReadSerializerTag(buffer, offset, SerializerTagPrefix, out version);

			// The type byte sits directly after the tag. The post-increment leaves offset on the
			// first payload field, which is where the readers start.
			byte itemTypeIndicator = buffer[offset++];
			switch (itemTypeIndicator)
			{
				case MainPointIndicator:
					// Offset is passed by ref, so the reader's advance over its fields becomes the
					// value returned below.
					item = DeserializeMainPoint(buffer, ref offset, version);
					break;
				case GradientPointIndicator:
					item = DeserializeGradientPoint(buffer, ref offset, version);
					break;
				default:
					throw new NotSupportedException("unknown chainage metadata type " + itemTypeIndicator);
			}

			return offset;
		}

		/// <summary>
		/// Reads one interval record the same way as the point overload: tag and version first,
		/// then a type byte that chooses among seven readers. A point indicator (1 or 2) throws
		/// here.
		/// </summary>
		public static int Deserialize(byte[] buffer, int offset, out IntervalMetadataItemBase item)
		{
			byte version;
			offset = ByteConverter.ReadSerializerTag(buffer, offset, SerializerTagPrefix, out version);

			byte itemTypeIndicator = buffer[offset++];
			switch (itemTypeIndicator)
			{
				case HorizontalElementIndicator:
					item = DeserializeHorizontalElement(buffer, ref offset, version);
					break;
				case HorizontalDirChangeIndicator:
					// Direction changes have their own indicator even though the element is a
					// HorizontalTrackElement, so this branch rebuilds the subclass rather than a
					// plain horizontal element.
					item = DeserializeHorizontalDirectionChangeElement(buffer, ref offset, version);
					break;
				case CantElementIndicator:
					item = DeserializeCantElement(buffer, ref offset, version);
					break;
				case GaugeExtensionElementIndicator:
					item = DeserializeGaugeExtensionElement(buffer, ref offset, version);
					break;
				case VerticalElementIndicator:
					item = DeserializeVerticalElement(buffer, ref offset, version);
					break;
				case PrecamberElementIndicator:
					item = DeserializePrecamberElement(buffer, ref offset, version);
					break;
				case PantographElementIndicator:
					item = DeserializePantographHeightElement(buffer, ref offset, version);
					break;
				default:
					throw new NotSupportedException("unsupported interval metadata type " + itemTypeIndicator);
			}

			return offset;
		}

		#endregion

		#region TrackMainPoint serialization

		/// <summary>
		/// Serializes a track main point (MP metadata item) into a byte array, using the current version
		/// (V1) of the specification.
		/// </summary>
		/// <param name="item">Item to serialize to an array of bytes.</param>
		/// <returns>An array of bytes, whcih represents the serialized item.</returns>
		internal static byte[] SerializeMainPoint(TrackMainPoint item)
		{
			// offsets
			//  0 - tag
			//  4 - type (2 bytes)
			//  6 - mp class - 1 byte
			//  7 - mp type - 4 bytes
			// 11 - LocalChainage - 8 bytes

			byte[] buffer = new byte[SerializerTagPrefix.Length + 2 /* type indicator + dummy padding */
									 + 1 /* mp class */ + 4 /* mp type */ + 8 /* local chainage (offset) */];

			// Main points are written as version 1, the only version DeserializeMainPoint accepts.
			// The payload that follows the header is 13 bytes: class, type and chainage.
			int offset = WriteSerializerTag(buffer, 1, MainPointIndicator);

			// The class is narrowed to one byte, and an unchecked cast keeps only the low 8 bits,
			// so class values must stay within 0 to 255 to survive a round trip.
			buffer[offset++] = (byte)item.Class;
			// The point type takes a full 4-byte int and is read back with the matching int
			// overload.
			offset = ByteConverter.Write(buffer, offset, (int)item.Type);
			offset = ByteConverter.Write(buffer, offset, item.LocalChainage);

			return buffer;
		}

		/// <summary>
		/// Deserializes a specific implementation of ItmMainPoint from a buffer starting at the offste specified.
		/// The version of the interface implemented by the buffer (<see cref="version"/>) is used to distinguish
		/// between the actual implementations of the interface. The type of the item returned is set to the 
		/// representing interface type.
		/// </summary>
		/// <param name="buffer">Binary array used to read the bytes and convert into metadata item.</param>
		/// <param name="offset">Offset used for starting the read operation.</param>
		/// <param name="version">The version of the serialized item, which triggers the correct deserialization of the buffer.</param>
		/// <returns>The track main point metadata item.</returns>
		private static TrackMainPoint DeserializeMainPoint(byte[] buffer, ref int offset, byte version)
		{
			// Any version other than 1 is rejected before any payload byte is consumed.
			if (version != 1)
			{
				throw new NotSupportedException("invalid mp metadata version " + version);
			}

			// The byte is cast straight to the enum, so a value with no defined member still
			// yields an enum value rather than an error.
			TrackMainPointClass mpClass = (TrackMainPointClass)buffer[offset++];

			int mpType;
			offset = ByteConverter.Read(buffer, offset, out mpType);
			double localChainage;
			offset = ByteConverter.Read(buffer, offset, out localChainage);

			TrackMainPointType type = (TrackMainPointType)mpType;

			// The constructor takes chainage, class, type, while the record stores class, type,
			// chainage.
			return new TrackMainPoint(localChainage, mpClass, type);
		}

		#endregion

		#region vertical interserction point (AKA gradient point) serialization

		/// <summary>
		/// Serializes a vertical intersection point (VIP metadata item) into a byte array, using the current version
		/// (V2) of the specification.
		/// </summary>
		/// <param name="item">Item to serialize to an array of bytes.</param>
		/// <returns>An array of bytes, whcih represents the serialized item.</returns>
		internal static byte[] SerializeVerticalElement(VerticalIntersectionPoint item)
		{
			// Three doubles follow the header, 24 payload bytes. The header is written with
			// version 2, the layout whose reader expects a third double.
			byte[] buffer = new byte[SerializerTagPrefix.Length + 2 /* type indicator + dummy padding */
									 + 8 /* local chainage (offset) */ + 8 /*radius*/ + 8 /* virtual elevation */ ];

			// Offsets
			//  0 - serializer tag
			//  4 - version & itemType
			//  6 - local chainage, 8 bytes
			// 14 - round
			// 22 - elevation

			int offset = WriteSerializerTag(buffer, 2, GradientPointIndicator);

			offset = ByteConverter.Write(buffer, offset, item.LocalChainage);
			offset = ByteConverter.Write(buffer, offset, item.Radius);
			offset = ByteConverter.Write(buffer, offset, item.VirtualElevation);

			return buffer;
		}

		/// <summary>
		/// Deserializes a specific implementation of ItmGradientePoint from a buffer starting at the offste specified.
		/// The version of the interface implemented by the buffer (<see cref="version"/>) is used to distinguish
		/// between the actual implementations of the interface. The type of the item returned is set to the 
		/// representing interface type.
		/// </summary>
		/// <param name="buffer">Binary array used to read the bytes and convert into metadata item.</param>
		/// <param name="offset">Offset used for starting the read operation.</param>
		/// <param name="version">The version of the serialized item, which triggers the correct deserialization of the buffer.</param>
		/// <returns>The gradient point metadata item.</returns>
		private static VerticalIntersectionPoint DeserializeGradientPoint(byte[] buffer, ref int offset, byte version)
		{
			// Version 1 records hold two doubles and version 2 records hold three. Both versions
			// share the first two fields, so those are read before the version is examined. For an
			// unknown version, offset has already moved 16 bytes when the exception is thrown.
			double localChainage, elevation, radius;

			offset = ByteConverter.Read(buffer, offset, out localChainage);
			offset = ByteConverter.Read(buffer, offset, out elevation);

			if (version == 1)
			{
				// Version 1 carries no radius, and NaN marks it as absent. Comparisons with NaN
				// are always false, so code that reads Radius from such records has to test it
				// with double.IsNaN.
				radius = double.NaN;
			}
			else if (version == 2)
			{
				// Version 2 supplies the radius as the third double.
				offset = ByteConverter.Read(buffer, offset, out radius);
			}
			else
			{
				throw new NotSupportedException("invalid gradient point metadata version " + version);
			}

			return new VerticalIntersectionPoint(localChainage, elevation, radius);
		}

		#endregion

		#region vertical element serialization

		/// <summary>
		/// Serializes a vertical element into a byte array, using the current version
		/// (V2) of the specification.
		/// </summary>
		/// <param name="item">Item to serialize to an array of bytes.</param>
		/// <returns>An array of bytes, whcih represents the serialized item.</returns>
		public static byte[] SerializeVerticalElement(VerticalTrackElement item)
		{
			// Offsets
			//  0 - serializer tag
			//  4 - version & itemType
			//  6 - local start chainage, 8 bytes
			// 14 - local end chainage, 8 bytes
			// 22 - start virtual elevation, 8 bytes
			// 30 - end virtual elevation, 8 bytes
			// 38 - start radius, 8 bytes
			// 46 - end radius, 8 bytes
			// 54 - vertical curve type, 1 byte

			byte[] buffer = new byte[SerializerTagPrefix.Length + 2 /* type indicator + dummy padding */
									 + 6 * 8 + 1 /* vertical curve type*/ ];

			// Written as version 2: six doubles (48 bytes) and a final curve-type byte, 49 payload
			// bytes in all.
			int offset = WriteSerializerTag(buffer, 2, VerticalElementIndicator);

			offset = ByteConverter.Write(buffer, offset, item.LocalStartChainage);
			offset = ByteConverter.Write(buffer, offset, item.LocalEndChainage);
			offset = ByteConverter.Write(buffer, offset, item.StartVirtualElevation);
			offset = ByteConverter.Write(buffer, offset, item.EndVirtualElevation);
			offset = ByteConverter.Write(buffer, offset, item.StartRadius);
			offset = ByteConverter.Write(buffer, offset, item.EndRadius);
			// The curve type is narrowed to a byte. This is the field that version 1 records lack.
			buffer[offset++] = (byte)item.VerticalCurveType;

			return buffer;
		}

		/// <summary>
		/// Accepts versions 1 and 2. Both begin with the same six doubles in the writer's order,
		/// and only version 2 appends the curve-type byte. A version 1 payload is therefore 48
		/// bytes and a version 2 payload is 49.
		/// </summary>
		private static VerticalTrackElement DeserializeVerticalElement(byte[] buffer, ref int offset, byte version)
		{
			// Rejects 0 and anything above 2 before any payload is read.
			if (version < 1 || version > 2)
			{
				throw new NotSupportedException("invalid gradient point metadata version " + version);
			}

			VerticalCurveType radiusType;
			double localStartChainage, localEndChainage, startRadius, endRadius, startVirtualElevation, endVirtualElevation;

			offset = ByteConverter.Read(buffer, offset, out localStartChainage);
			offset = ByteConverter.Read(buffer, offset, out localEndChainage);

			offset = ByteConverter.Read(buffer, offset, out startVirtualElevation);
			offset = ByteConverter.Read(buffer, offset, out endVirtualElevation);

			offset = ByteConverter.Read(buffer, offset, out startRadius);
			offset = ByteConverter.Read(buffer, offset, out endRadius);

			if (version == 1)
			{
				// Version 1 records carry no curve type, so Parabola is assigned.
				radiusType = VerticalCurveType.Parabola;
			}
			else
			{
				// Version 2 reads the trailing byte, which leaves offset one byte past the six
				// doubles.
				radiusType = (VerticalCurveType)buffer[offset++];
			}

			// The constructor takes start chainage, elevation and radius, then the end values. The
			// record instead stores both chainages, then both elevations, then both radii.
			return new VerticalTrackElement(localStartChainage, startVirtualElevation, startRadius, localEndChainage, endVirtualElevation, endRadius, radiusType);
		}

		#endregion

		#region horizontal element serialization

		/// <summary>
		/// Serializes a horizontal track element (HA metadata item) into a byte array, using the current version
		/// (V1) of the specification.
		/// </summary>
		/// <param name="item">Item to serialize to an array of bytes.</param>
		/// <returns>An array of bytes, whcih represents the serialized item.</returns>
		internal static byte[] SerializeHorizontalElement(HorizontalTrackElement item)
		{
			// Offsets
			//	0 - serializer tag
			//	4 - version & itemType
			//	6 - element type, 4 bytes
			//  10 - local start chainage, 8 bytes
			//  18 - local end chainage, 8 bytes
			//  26 - radius, 8 bytes
			//  34 - radius end, 8 bytes

			byte[] buffer = new byte[SerializerTagPrefix.Length + 2 /* type indicator + dummy padding */
					+ 4 /* horizontal element type */ + 4 * 8 /* local start and end chainage, radius start, radius end */];

			// Version 1 horizontal record: a 4-byte type followed by four doubles, 36 payload
			// bytes.
			int offset = WriteSerializerTag(buffer, 1, HorizontalElementIndicator);

			// The element type is stored as an int ahead of the chainages, and
			// DeserializeHorizontalElement reads it first as well.
			offset = ByteConverter.Write(buffer, offset, (int)item.Type);
			offset = ByteConverter.Write(buffer, offset, item.LocalStartChainage);
			offset = ByteConverter.Write(buffer, offset, item.LocalEndChainage);
			offset = ByteConverter.Write(buffer, offset, item.RadiusStart);
			offset = ByteConverter.Write(buffer, offset, item.RadiusEnd);

			return buffer;
		}
		/// <summary>
		/// Deserializes a specific implementation of HorizontalTrackElement from a buffer starting at the offste specified.
		/// The version of the interface implemented by the buffer (<see cref="version"/>) is used to distinguish
		/// between the actual implementations of the interface. The type of the item returned is set to the 
		/// representing interface type.
		/// </summary>

		/// <param name="buffer">Binary array used to read the bytes and convert into metadata item.</param>
		/// <param name="offset">Offset used for starting the read operation.</param>
		/// <param name="version">The version of the serialized item, which triggers the correct deserialization of the buffer.</param>
		/// <returns>The arc metadata item.</returns>

		private static HorizontalTrackElement DeserializeHorizontalElement(byte[] buffer, ref int offset, byte version)
		{
			// Only version 1 exists for horizontal elements.
			if (version != 1)
			{
				throw new NotSupportedException("invalid horizontal element metadata version " + version);
			}

			int type;

			double localStartChainage, localEndChainage, radius, radiusEnd;
			offset = ByteConverter.Read(buffer, offset, out type);
			offset = ByteConverter.Read(buffer, offset, out localStartChainage);
			offset = ByteConverter.Read(buffer, offset, out localEndChainage);
			offset = ByteConverter.Read(buffer, offset, out radius);
			offset = ByteConverter.Read(buffer, offset, out radiusEnd);


			// The int is cast to the enum without validation, like the other enum fields here.
			var hTrackType = (HorizontalTrackElementType)type;

			// The constructor order is start, end, type, then the two radii, while the record puts
			// the type first.
			return new HorizontalTrackElement(localStartChainage, localEndChainage, hTrackType, radius, radiusEnd);
		}

		#endregion

		#region horizontal direction element serialization

		/// <summary>
		/// Serializes a horizontal direction chan element (HDC metadata item) into a byte array, using the current version
		/// (V1) of the specification.
		/// </summary>
		/// <param name="item">Item to serialize to an array of bytes.</param>
		/// <returns>An array of bytes, which represents the serialized item.</returns>
		internal static byte[] SerializeHorizontalDirectionChangeElement(HorizontalDirectionChangeElement item)
		{
			// Offsets
			//	0 - serializer tag
			//	4 - version & itemType
			//	6 - local start chainage, 8 bytes
			//  14  - direction change, 8 bytes

			byte[] buffer = new byte[SerializerTagPrefix.Length + 2 /* type indicator + dummy padding */
					+ 8 + 8 /* local chainage (offset),  direction change*/];

			// Version 1 record with its own indicator, so the interval Deserialize overload
			// rebuilds a HorizontalDirectionChangeElement rather than its base type. Two doubles
			// follow, 16 payload bytes.
			int offset = WriteSerializerTag(buffer, 1, HorizontalDirChangeIndicator);

			// Only the start chainage is stored. The element's constructor fixes its end chainage,
			// type and radii, so they need no fields.
			offset = ByteConverter.Write(buffer, offset, item.LocalStartChainage);
			offset = ByteConverter.Write(buffer, offset, item.DirectionChange);

			return buffer;
		}

		/// <summary>
		/// Deserializes an implementation of HorizontalDirectionChangeElement from a buffer starting at the offste specified.
		/// The version of the interface implementeds (<see cref="version"/>) is used to distinguish
		/// between the actual implementations of the interface. The type of the item returned is set to the 
		/// representing interface type.
		/// </summary>
		/// <param name="buffer">Binary array used to read the bytes and convert into metadata item.</param>
		/// <param name="offset">Offset used for starting the read operation.</param>
		/// <param name="version">The version of the serialized item, which triggers the correct deserialization of the buffer.</param>
		/// <returns>An deserialized Track.Metadata.ItmHorizontalDirectionChangeElement.</returns>
		private static HorizontalDirectionChangeElement DeserializeHorizontalDirectionChangeElement(byte[] buffer, ref int offset, byte version)
		{
			// Only version 1 is accepted.
			if (version != 1)
			{
				throw new NotSupportedException("invalid horizontal element metadata version " + version);
			}

			double localStartChainage, directionChange;

			offset = ByteConverter.Read(buffer, offset, out localStartChainage);
			offset = ByteConverter.Read(buffer, offset, out directionChange);

			// The constructor sets the end chainage equal to the start, the type to
			// DirectionChange and both radii to 0, which matches what the writer left out.
			return new HorizontalDirectionChangeElement(localStartChainage, directionChange);
		}

		#endregion

		#region cant track element serialization

		/// <summary>
		/// Serializes a IntervalData.CantTrackElement into a byte array, using the current version
		/// (V1) of the specification.
		/// </summary>
		/// <param name="item">Item to serialize to an array of bytes.</param>
		/// <returns>An array of bytes, which represents the serialized item.</returns>
		internal static byte[] SerializeCantElement(CantTrackElement item)
		{
			// Offsets
			//	0 - serializer tag
			//	4 - version & itemType
			//	6 - canted-ramp type, 4 bytes
			//  10 - local start chainage, 8 bytes

			//  18 - local end chainage, 8 bytes
			//  26 - start cant/left, 8 bytes
			//  34 - start cant/right, 8 bytes
			//  42 - end cant/left, 8 bytes
			//  50 - end cant/right, 8 bytes

			byte[] buffer = new byte[SerializerTagPrefix.Length + 2 /* type indicator + dummy padding */
					+ 4 + 6 * 8 /* ramp type, local start and end chainage, start left, start right, end left and end right */];

			// Version 1 cant record: a 4-byte ramp type and six doubles, 52 payload bytes.
			int offset = WriteSerializerTag(buffer, 1, CantElementIndicator);

			// The ramp type leads the record and is stored as an int.
			offset = ByteConverter.Write(buffer, offset, (int)item.RampType);
			offset = ByteConverter.Write(buffer, offset, item.LocalStartChainage);
			offset = ByteConverter.Write(buffer, offset, item.LocalEndChainage);
			// Cant values follow in the order start-left, start-right, end-left, end-right, and
			// DeserializeCantElement reads them in the same order.
			offset = ByteConverter.Write(buffer, offset, item.StartCantLeft);
			offset = ByteConverter.Write(buffer, offset, item.StartCantRight);
			offset = ByteConverter.Write(buffer, offset, item.EndCantLeft);
			offset = ByteConverter.Write(buffer, offset, item.EndCantRight);

			return buffer;
		}
		/// <summary>
		/// Deserializes a specific implementation of CantTrackElementh from a buffer starting at the offste specified.
		/// The version of the interface implemented by the buffer (<see cref="version"/>) is used to distinguish
		/// between the actual implementations of the interface. The type of the item returned is set to the 
		/// representing interface type.
		/// </summary>
		/// <param name="buffer">Binary array used to read the bytes and convert into metadata item.</param>
		/// <param name="offset">Offset used for starting the read operation.</param>
		/// <param name="version">The version of the serialized item, which triggers the correct deserialization of the buffer.</param>
		private static CantTrackElement DeserializeCantElement(byte[] buffer, ref int offset, byte version)
		{
			// Only version 1 is accepted.
			if (version != 1)
			{
				throw new NotSupportedException("invalid cant metadata version " + version);
			}

			int rampType;

			double localStartChainage, localEndChainage, startCantLeft, startCantRight, endCantLeft, endCantRight;
			offset = ByteConverter.Read(buffer, offset, out rampType);
			offset = ByteConverter.Read(buffer, offset, out localStartChainage);
			offset = ByteConverter.Read(buffer, offset, out localEndChainage);
			offset = ByteConverter.Read(buffer, offset, out startCantLeft);
			offset = ByteConverter.Read(buffer, offset, out startCantRight);
			offset = ByteConverter.Read(buffer, offset, out endCantLeft);
			offset = ByteConverter.Read(buffer, offset, out endCantRight);

			// Undefined ramp values are kept as raw enum values. CantTrackElement compares
			// RampType against named members, so such a value matches none of them.
			var rampTypeEnum = (CantTrackElementRampType)rampType;

			// The constructor expects the ramp type between the start and end cant pairs, not
			// first as in the record.
			return new CantTrackElement(localStartChainage, localEndChainage, startCantLeft, startCantRight, rampTypeEnum, endCantLeft, endCantRight);
		}

		#endregion

		#region gauge extension serialization

		/// <summary>
		/// Serializes a GaugeExtensionElement into a byte array, using the current version
		/// (V1) of the specification.
		/// </summary>
		/// <param name="item">Item to serialize to an array of bytes.</param>
		/// <returns>An array of bytes, which represents the serialized item.</returns>
		internal static byte[] SerializeGaugeExtensionElement(GaugeExtensionElement item)
		{
			// Offsets
			//	0 - serializer tag
			//	4 - version & itemType
			//  6 - local start chainage, 8 bytes
			// 14 - local end chainage, 8 bytes
			// 22 - start extension left, 8 bytes
			// 30 - start extension right, 8 bytes
			// 38 - end extension left, 8 bytes
			// 46 - end extension right, 8 bytes

			byte[] buffer = new byte[SerializerTagPrefix.Length + 2 /* type indicator + dummy padding */ + 6 * 8 /* start and end chainage, 4 extensions */];

			// Version 1 gauge record: six doubles, 48 payload bytes, in the same order the reader
			// uses.
			int offset = WriteSerializerTag(buffer, 1, GaugeExtensionElementIndicator);
			offset = ByteConverter.Write(buffer, offset, item.LocalStartChainage);
			offset = ByteConverter.Write(buffer, offset, item.LocalEndChainage);
			offset = ByteConverter.Write(buffer, offset, item.StartExtensionLeft);
			offset = ByteConverter.Write(buffer, offset, item.StartExtensionRight);
			offset = ByteConverter.Write(buffer, offset, item.EndExtensionLeft);
			offset = ByteConverter.Write(buffer, offset, item.EndExtensionRight);

			return buffer;
		}

		/// <summary>
		/// The constructor runs each extension through VerifyRange. A record whose extension lies
		/// outside −0.1 to 0.1 therefore throws ArgumentOutOfRangeException here, after offset has
		/// already moved past the six doubles.
		/// </summary>
		private static GaugeExtensionElement DeserializeGaugeExtensionElement(byte[] buffer, ref int offset, byte version)
		{
			// Only version 1 is accepted.
			if (version != 1)
			{
				throw new NotSupportedException("invalid gauge extension metadata version " + version);
			}

			double localStartChainage, localEndChainage, startExtensionLeft, startExtensionRight, endExtensionLeft, endExtensionRight;

			// Offsets
			//	0 - serializer tag
			//	4 - version & itemType
			//  6 - local start chainage, 8 bytes
			// 14 - local end chainage, 8 bytes
			// 22 - start extension left, 8 bytes
			// 30 - start extension right, 8 bytes
			// 38 - end extension left, 8 bytes
			// 46 - end extension right, 8 bytes

			offset = ByteConverter.Read(buffer, offset, out localStartChainage);
			offset = ByteConverter.Read(buffer, offset, out localEndChainage);
			offset = ByteConverter.Read(buffer, offset, out startExtensionLeft);
			offset = ByteConverter.Read(buffer, offset, out startExtensionRight);
			offset = ByteConverter.Read(buffer, offset, out endExtensionLeft);
			offset = ByteConverter.Read(buffer, offset, out endExtensionRight);

			return new GaugeExtensionElement(localStartChainage, localEndChainage, startExtensionLeft, startExtensionRight,
				endExtensionLeft, endExtensionRight);
		}

		#endregion

		#region precamber element serialization

		/// <summary>
		/// Serializes a IntervalData.PrecamberElement into a byte array, using the current version
		/// (V1) of the specification.
		/// </summary>
		/// <param name="item">Item to serialize to an array of bytes.</param>
		/// <returns>An array of bytes, which represents the serialized item.</returns>
		public static byte[] SerializeHorizontalElement(PrecamberElement item)
		{
			// Offsets
			//	0 - serializer tag
			//	4 - version & itemType
			//	6 - local start chainage, 8 bytes
			//	14 - local end chainage, 8 bytes
			//	22 - mid-span, 8 bytes

			byte[] buffer = new byte[SerializerTagPrefix.Length
									 + 2 /* type indicator + dummy padding */
									 + 3 * 8 /* local start and end chainage, and mid-span */];

			// Writes a precamber element as a version 1 record: three doubles, 24 payload bytes.
			// This method shares its name with the horizontal element writer, and overload
			// resolution picks it from the PrecamberElement argument type.
			int offset = WriteSerializerTag(buffer, 1, PrecamberElementIndicator);

			offset = ByteConverter.Write(buffer, offset, item.LocalStartChainage);
			offset = ByteConverter.Write(buffer, offset, item.LocalEndChainage);
			// Mid-span is the last field, and DeserializePrecamberElement reads it back third.
			offset = ByteConverter.Write(buffer, offset, item.MidSpan);

			return buffer;
		}
		/// <summary>
		/// Deserializes an implementation of PrecamberElement from a buffer starting at the offste specified.
		/// The version of the interface implementeds (<see cref="version"/>) is used to distinguish
		/// between the actual implementations of the interface. The type of the item returned is set to the 
		/// representing interface type.
		/// </summary>
		/// <param name="buffer">Binary array used to read the bytes and convert into metadata item.</param>
		/// <param name="offset">Offset used for starting the read operation.</param>
		/// <param name="version">The version of the serialized item, which triggers the correct deserialization of the buffer.</param>
		/// <returns>An deserialized Track.Metadata.ItmPrecamberElement.</returns>
		private static PrecamberElement DeserializePrecamberElement(byte[] buffer, ref int offset, byte version)
		{
			// Only version 1 is accepted.
			if (version != 1)
			{
				throw new NotSupportedException("invalid precamber metadata version " + version);
			}

			double localStartChainage, localEndChainage, midSpan;

			offset = ByteConverter.Read(buffer, offset, out localStartChainage);
			offset = ByteConverter.Read(buffer, offset, out localEndChainage);
			offset = ByteConverter.Read(buffer, offset, out midSpan);

			// The constructor order (start, end, mid-span) matches the record order.
			return new PrecamberElement(localStartChainage, localEndChainage, midSpan);
		}
		#endregion

		#region pantograph height serialization

		/// <summary>
		/// Serializes a PantographHeightElement into a byte array, using the current version
		/// (V1) of the specification.
		/// </summary>
		/// <param name="item">Item to serialize to an array of bytes.</param>
		/// <returns>An array of bytes, whcih represents the serialized item.</returns>
		public static byte[] SerializePantographElement(PantographHeightElement item)
		{
			// Offsets
			//	0 - serializer tag
			//	4 - version & itemType
			//	6 - local start chainage, 8 bytes
			//	14 - local end chainage, 8 bytes
			//	22 - start pantograph height, 8 bytes
			//  30 - end pantograph height, 8 bytes

			byte[] buffer = new byte[SerializerTagPrefix.Length
									 + 2 /* type indicator + dummy padding */
									 + 4 * 8 /* local start and end chainage and pantograph heights */];

			// Version 1 pantograph record: four doubles, 32 payload bytes.
			int offset = WriteSerializerTag(buffer, 1, PantographElementIndicator);

			offset = ByteConverter.Write(buffer, offset, item.LocalStartChainage);
			offset = ByteConverter.Write(buffer, offset, item.LocalEndChainage);
			// The heights follow both chainages, start before end, in the order the reader
			// expects.
			offset = ByteConverter.Write(buffer, offset, item.PantographStartHeight);
			offset = ByteConverter.Write(buffer, offset, item.PantographEndHeight);

			return buffer;
		}
		/// <summary>
		/// Deserializes an implementation of PantographHeightElement from a buffer starting at the offste specified.
		/// The version of the interface implementeds (<see cref="version"/>) is used to distinguish
		/// between the actual implementations of the interface. The type of the item returned is set to the 
		/// representing interface type.
		/// </summary>
		/// <param name="buffer">Binary array used to read the bytes and convert into metadata item.</param>
		/// <param name="offset">Offset used for starting the read operation.</param>
		/// <param name="version">The version of the serialized item, which triggers the correct deserialization of the buffer.</param>
		/// <returns>An deserialized Track.Metadata.PantographHeightElement.</returns>
		private static PantographHeightElement DeserializePantographHeightElement(byte[] buffer, ref int offset, byte version)
		{
			// Only version 1 is accepted.
			if (version != 1)
			{
				throw new NotSupportedException("invalid precamber metadata version " + version);
			}

			double localStartChainage, localEndChainage, pantographStartHeight, pantographEndHeight;

			offset = ByteConverter.Read(buffer, offset, out localStartChainage);
			offset = ByteConverter.Read(buffer, offset, out localEndChainage);
			offset = ByteConverter.Read(buffer, offset, out pantographStartHeight);
			offset = ByteConverter.Read(buffer, offset, out pantographEndHeight);

			// The constructor order is start chainage, end chainage, start height, end height, the
			// same as the record.
			return new PantographHeightElement(localStartChainage, localEndChainage, pantographStartHeight, pantographEndHeight);
		}
		#endregion

		#region metadata serialization helpers

		/// <summary>
		/// Writes the record header for every serializer. It always starts at index 0, so each
		/// writer produces one record per array. It returns the index of the first payload byte.
		/// </summary>
		private static int WriteSerializerTag(byte[] buffer, byte version, byte typeIndicator)
		{
			int offset = 0;

			// ByteConverter puts the prefix and the version into the buffer and returns the next
			// free index.
			offset = ByteConverter.WriteSerializerTag(buffer, offset, SerializerTagPrefix, version);
			// The type byte comes directly after the tag, and Deserialize reads it back with
			// buffer[offset++].
			buffer[offset++] = typeIndicator;

			return offset;
		}

		#endregion
	}
}
