/*
 * Decompresses one scan line's Snappy sections into pooled byte buffers and yields one raw point
 * per index, summing the angle increments as it goes. CanHandle decides from the section list
 * whether this decoder fits: four sections in a fixed order (distance, intensity, two cumulative
 * angles), plus an optional fifth filter-tag section. EnumerateRawData relies on that same order
 * and reads each point's values at offset i*4 or i*2 of the matching buffer. Because it is an
 * iterator, nothing is rented or checked until the first MoveNext, and the buffers go back to the
 * pool when enumeration ends or the enumerator is disposed.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Scanning.PointStreamProtocol.Internal;
using Brimeto.Rw.Scanning.PointStreamProtocol.Snappy;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Decoder
{
	internal sealed class SnappyCumulativeDecoder : PointStreamDecoderBase
	{
		private static readonly SnappyCodec Snappy = new SnappyCodec();
		private static readonly ArrayPool<byte> ArrayPool = ArrayPool<byte>.Shared;

		/// <summary>
		/// Returns true only for 4 or 5 sections whose natures and compression/strategy pairs
		/// match, by position, the order EnumerateRawData reads; any other count returns false
		/// before any section is read.
		/// </summary>
		internal static bool CanHandle(IReadOnlyList<PointStreamScanLineSection> sections)
		{
			int count = sections.Count;
			if (count < 4 || count > 5)
				return false;

			PointStreamScanLineSection distance = sections[0];
			PointStreamScanLineSection intensity = sections[1];
			PointStreamScanLineSection vtAngleSection = sections[2];
			PointStreamScanLineSection hzAngleSection = sections[3];

			bool canHandle = distance.Nature == PointStreamDataNature.DistanceFloat
				&& distance.HasCompressionStrategy(PointStreamDataCompression.Snappy, PointStreamDataStrategy.Absolute);
			canHandle &= intensity.Nature == PointStreamDataNature.IntensityUshort
				&& intensity.HasCompressionStrategy(PointStreamDataCompression.Snappy, PointStreamDataStrategy.Absolute);
			canHandle &= vtAngleSection.Nature == PointStreamDataNature.VerticalAngleFloat
				&& vtAngleSection.HasCompressionStrategy(PointStreamDataCompression.Snappy, PointStreamDataStrategy.Cumulative);
			canHandle &= hzAngleSection.Nature == PointStreamDataNature.HorizontalAngleFloat
				&& hzAngleSection.HasCompressionStrategy(PointStreamDataCompression.Snappy, PointStreamDataStrategy.Cumulative);

			// With exactly four sections the filter-tag section is simply absent and is not
			// checked.
			if (count <= 4)
				return canHandle;

			PointStreamScanLineSection fieldFlags = sections[4];
			canHandle &= fieldFlags.Nature == PointStreamDataNature.FilterTag
				&& fieldFlags.HasCompressionStrategy(PointStreamDataCompression.Snappy, PointStreamDataStrategy.Absolute);

			return canHandle;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override IEnumerable<RawStreamPoint> EnumerateRawData(PointStreamScanLine line)
		{
			PointStreamScanLineHeader header = line.Header;
			int nbPoints = header.NbPoints;

			PointStreamScanLineSection[] array = PointStreamScanLine.EnumerateSections(line.Buffer, header).ToArray();
			PointStreamScanLineSection rawDistance = array[0];
			PointStreamScanLineSection intensity = array[1];
			PointStreamScanLineSection vtAngle = array[2];
			PointStreamScanLineSection hzAngle = array[3];
			// Flags are read only when the header version is 3 or higher and a fifth section
			// exists; otherwise every point gets flag 0.
			bool hasFieldFlags = header.Version >= 3 && array.Length > 4;
			PointStreamScanLineSection fieldFlags = hasFieldFlags ? array[4] : default;

			// Because this is an iterator, this exception surfaces on the first MoveNext, not when
			// EnumerateRawData is called.
			if (nbPoints < 0)
				throw new ArgumentOutOfRangeException(nameof(line), nbPoints, "The scan line header reports a negative number of points.");

			// checked turns a point count too large for a byte length into an OverflowException
			// instead of a wrapped, too small rent; e.g. 1000 points need 4000 bytes per float
			// section and 2000 for intensity.
			int floatBufferLength = checked(nbPoints * 4);
			int shortBufferLength = checked(nbPoints * 2);

			byte[] distanceRaw = ArrayPool.Rent(floatBufferLength);
			byte[] intensityRaw = ArrayPool.Rent(shortBufferLength);
			byte[] vtAngleRaw = ArrayPool.Rent(floatBufferLength);
			byte[] hzAngleRaw = ArrayPool.Rent(floatBufferLength);
			byte[] fieldFlagRaw = ArrayPool.Rent(nbPoints);
			try
			{
				// Rented arrays may be longer than requested and hold data from an earlier renter,
				// so the used range is zeroed; bytes that decompression does not write then read
				// as zero.
				Array.Clear(distanceRaw, 0, floatBufferLength);
				Array.Clear(intensityRaw, 0, shortBufferLength);
				Array.Clear(vtAngleRaw, 0, floatBufferLength);
				Array.Clear(hzAngleRaw, 0, floatBufferLength);
				Array.Clear(fieldFlagRaw, 0, nbPoints);

				Snappy.Uncompress(rawDistance.Buffer, distanceRaw);
				Snappy.Uncompress(intensity.Buffer, intensityRaw);
				Snappy.Uncompress(vtAngle.Buffer, vtAngleRaw);
				Snappy.Uncompress(hzAngle.Buffer, hzAngleRaw);
				if (hasFieldFlags)
					Snappy.Uncompress(fieldFlags.Buffer, fieldFlagRaw);

				// Angles are stored as increments and summed in double before the cast to float,
				// which keeps rounding from building up along the line; increments 0.5, 0.25, 0.25
				// give 0.5, 0.75, 1.0.
				double verAngle = default;
				double horAngle = default;
				for (int i = 0; i < nbPoints; i++)
				{
					float distance = BitConverter.ToSingle(distanceRaw, i * 4);
					ushort reflectance = BitConverter.ToUInt16(intensityRaw, i * 2);
					// The third section's increments accumulate into verAngle and the fourth's into
					// horAngle, which are passed in that order to RawStreamPoint.
					verAngle += BitConverter.ToSingle(vtAngleRaw, i * 4);
					horAngle += BitConverter.ToSingle(hzAngleRaw, i * 4);
					byte filterFlags = hasFieldFlags ? fieldFlagRaw[i] : (byte)0;

					yield return new RawStreamPoint(distance, reflectance, (float)verAngle, (float)horAngle, filterFlags);
				}
			}
			finally
			{
				// Runs when the loop finishes, when the consumer disposes the enumerator early
				// (e.g. break out of foreach) or on an exception, so each buffer returns to the
				// shared pool once.
				ArrayPool.Return(distanceRaw);
				ArrayPool.Return(intensityRaw);
				ArrayPool.Return(vtAngleRaw);
				ArrayPool.Return(hzAngleRaw);
				ArrayPool.Return(fieldFlagRaw);
			}
		}
	}
}
