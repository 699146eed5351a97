/*
 * Decodes scan lines whose sections are stored uncompressed with absolute values, reading each
 * point's distance, intensity, angles and optional filter tag straight from its section by index.
 * CanHandle accepts four or five such sections, and EnumerateRawData matches them by nature before
 * walking count points.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Scanning.PointStreamProtocol.Internal;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Decoder
{
	internal sealed class SimpleTornadoDecoder : PointStreamDecoderBase
	{
		public SimpleTornadoDecoder ()
		{
		}

		[MethodImpl ( MethodImplOptions.AggressiveInlining )]
		public override IEnumerable<RawStreamPoint> EnumerateRawData ( PointStreamScanLine line )
		{
			var header = line.Header;
			var count = header.NbPoints;

			var sectionD = default ( PointStreamScanLineSection );
			var sectionI = default ( PointStreamScanLineSection );
			var sectionV = default ( PointStreamScanLineSection );
			var sectionH = default ( PointStreamScanLineSection );
			var sectionT = default ( PointStreamScanLineSection );

			// Sections are matched by nature, not position; unknown natures are ignored and a
			// repeated nature keeps the later section.
			foreach ( var section in PointStreamScanLine.EnumerateSections ( line.Buffer, header ) )
			{
				switch (section.Nature)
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
				}
			}

			// A tag section left at its default has offset zero and is treated as absent; every
			// point then gets tag 0, which the base class's default Filter accepts.
			if ( sectionT.Offset == 0 )
			{ 
				for ( int i = 0 ; i < count ; i++ )
				{
					var distance = sectionD.GetFloat ( i );
					var reflectance = sectionI.GetUshort ( i );
					var verAngle = sectionV.GetFloat ( i );
					var horAngle = sectionH.GetFloat ( i );
					var tags = ( byte ) 0;
					yield return new RawStreamPoint ( distance, reflectance, verAngle, horAngle, tags );
				}
			}
			else
			{
				for ( int i = 0 ; i < count ; i++ )
				{
					var distance = sectionD.GetFloat ( i );
					var reflectance = sectionI.GetUshort ( i );
					var verAngle = sectionV.GetFloat ( i );
					var horAngle = sectionH.GetFloat ( i );
					var tags = sectionT.GetByte ( i );
					yield return new RawStreamPoint ( distance, reflectance, verAngle, horAngle, tags );
				}
			}
		}

		internal static bool CanHandle ( IReadOnlyList<PointStreamScanLineSection> sections )
		{
			var count = sections.Count;
			// Only the count and each section's compression and strategy are checked here, not
			// their natures.
			if ( count < 4 || count > 5 )
			{
				return false;
			}
			// All rejects the whole line if even one section is compressed or cumulative.
			return sections.All ( s => s.HasCompressionStrategy ( PointStreamDataCompression.None, PointStreamDataStrategy.Absolute ) );
		}
	}
}
