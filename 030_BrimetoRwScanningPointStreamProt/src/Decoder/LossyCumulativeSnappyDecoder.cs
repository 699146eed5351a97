/*
 * Decodes scan lines whose distance, intensity and both angle sections are Snappy-compressed
 * running deltas and whose filter-tag section is Snappy-compressed absolute bytes. CanHandle
 * checks that the first five sections have exactly that layout, and the factory only builds this
 * decoder after that check passes. EnumerateRawData locates the sections by nature, decompresses
 * each into a pooled buffer, then rebuilds every value by summing the scaled deltas point by
 * point. The buffers go back to the shared pool once the enumeration finishes or is disposed.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Scanning.PointStreamProtocol.Internal;
using Brimeto.Rw.Scanning.PointStreamProtocol.Snappy;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Decoder
{
	/// <summary>
	/// 'Lossy' cumulative decoder
	/// </summary>
	internal sealed class LossyCumulativeSnappyDecoder : PointStreamDecoderBase
	{
		/// <summary>
		/// The precision of distances
		/// </summary>
		public const float DistancePrecision = 0.0001f;

		/// <summary>
		/// The precision of angles
		/// </summary>
		public const float AnglePrecision = 8.73E-06f;

		private static readonly SnappyCodec Snappy = new SnappyCodec ();
		private static readonly ArrayPool<byte> ArrayPool = ArrayPool<byte>.Shared;

		public LossyCumulativeSnappyDecoder ()
		{
		}

		[MethodImpl ( MethodImplOptions.AggressiveInlining )]
		public override IEnumerable<RawStreamPoint> EnumerateRawData ( PointStreamScanLine line )
		{
			var header = line.Header;
			var count = header.NbPoints;

			GetSections ( PointStreamScanLine.EnumerateSections ( line.Buffer, header ), out var sectionD, out var sectionI, out var sectionV, out var sectionH, out var sectionT );

			// Four bytes per float delta and two per intensity delta; the angle buffers reuse the
			// float length, and the tag buffer needs one byte per point.
			var rawLengthD = count * 4;
			var rawLengthI = count * 2;

			// Rent can hand back larger arrays, so only the first count entries of each buffer are
			// read.
			var rawD = ArrayPool.Rent ( rawLengthD );
			var rawI = ArrayPool.Rent ( rawLengthI );
			var rawV = ArrayPool.Rent ( rawLengthD );
			var rawH = ArrayPool.Rent ( rawLengthD );
			var rawF = ArrayPool.Rent ( count );

			try
			{
				Snappy.Uncompress ( sectionD.Buffer, rawD );
				Snappy.Uncompress ( sectionI.Buffer, rawI );
				Snappy.Uncompress ( sectionV.Buffer, rawV );
				Snappy.Uncompress ( sectionH.Buffer, rawH );
				Snappy.Uncompress ( sectionT.Buffer, rawF );

				// Running sums start at zero and are kept in double, being cast to float only when
				// a point is emitted.
				var distance = 0d;
				var reflectance = 0;
				var verAngle = 0d;
				var horAngle = 0d;

				for ( var i = 0 ; i < count ; i++ )
				{
					// Each stored value is a delta in precision units: deltas 10 then 5 give
					// distances 0.001 then 0.0015.
					distance += BitConverter.ToSingle ( rawD, i * 4 ) * DistancePrecision;
					// Intensity deltas are shifted up eight bits before summing, so a delta of 3
					// adds 768; the sum is narrowed to ushort per point.
					reflectance += BitConverter.ToInt16 ( rawI, i * 2 ) << 8;
					verAngle += BitConverter.ToSingle ( rawV, i * 4 ) * AnglePrecision;
					horAngle += BitConverter.ToSingle ( rawH, i * 4 ) * AnglePrecision;

					// The tag byte is absolute, so it is taken as is rather than accumulated.
					yield return new RawStreamPoint ( ( float ) distance, ( ushort ) reflectance, ( float ) verAngle, ( float ) horAngle, rawF[i] );
				}
			}
			finally
			{
				// release memory
				ArrayPool.Return ( rawD );
				ArrayPool.Return ( rawI );
				ArrayPool.Return ( rawV );
				ArrayPool.Return ( rawH );
				ArrayPool.Return ( rawF );
			}
		}

		[MethodImpl ( MethodImplOptions.AggressiveInlining )]
		private static void GetSections ( IEnumerable<PointStreamScanLineSection> sections, out PointStreamScanLineSection sectionD, out PointStreamScanLineSection sectionI, out PointStreamScanLineSection sectionV, out PointStreamScanLineSection sectionH, out PointStreamScanLineSection sectionT )
		{
			// Any nature that never appears leaves its section at default.
			sectionD = default;
			sectionI = default;
			sectionV = default;
			sectionH = default;
			sectionT = default;

			foreach ( var section in sections )
			{
				// If a nature repeats, the later section wins; any other nature is rejected.
				switch ( section.Nature )
				{
					case PointStreamDataNature.DistanceFloat:
						sectionD = section;
						break;
					case PointStreamDataNature.IntensityUshort:
						sectionI = section;
						break;
					case PointStreamDataNature.VerticalAngleFloat:
						sectionV = section;
						break;
					case PointStreamDataNature.HorizontalAngleFloat:
						sectionH = section;
						break;
					case PointStreamDataNature.FilterTag:
						sectionT = section;
						break;
					case PointStreamDataNature.RailwayFullDataLossy:
						throw new NotSupportedException ( section.Nature.ToString () );
					default:
						throw new NotSupportedException ( section.Nature.ToString () );
				}
			}
		}

		internal static bool CanHandle ( IReadOnlyList<PointStreamScanLineSection> sections )
		{
			// Fewer than five sections cannot hold the required layout; sections past the fifth
			// are not checked.
			if ( sections.Count < 5 )
			{
				return false;
			}

			var sectionD = sections[0];
			var sectionI = sections[1];
			var sectionV = sections[2];
			var sectionH = sections[3];
			var sectionT = sections[4];

			if ( sectionD.Nature != PointStreamDataNature.DistanceFloat ||
				sectionD.Strategy != PointStreamDataStrategy.LossyCumulative ||
				sectionD.Compression != PointStreamDataCompression.Snappy )
			{
				return false;
			}

			if ( sectionI.Nature != PointStreamDataNature.IntensityUshort ||
				sectionI.Strategy != PointStreamDataStrategy.LossyCumulative ||
				sectionI.Compression != PointStreamDataCompression.Snappy )
			{
				return false;
			}

			if ( sectionV.Nature != PointStreamDataNature.VerticalAngleFloat ||
				sectionV.Strategy != PointStreamDataStrategy.LossyCumulative ||
				sectionV.Compression != PointStreamDataCompression.Snappy )
			{
				return false;
			}

			if ( sectionH.Nature != PointStreamDataNature.HorizontalAngleFloat ||
				sectionH.Strategy != PointStreamDataStrategy.LossyCumulative ||
				sectionH.Compression != PointStreamDataCompression.Snappy )
			{
				return false;
			}

			if ( sectionT.Nature != PointStreamDataNature.FilterTag ||
				sectionT.Strategy != PointStreamDataStrategy.Absolute ||
				sectionT.Compression != PointStreamDataCompression.Snappy )
			{
				return false;
			}

			return true;
		}
	}
}
