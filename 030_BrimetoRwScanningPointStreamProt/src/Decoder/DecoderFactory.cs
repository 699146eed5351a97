/*
 * Picks a decoder for a scan line by reading its section headers and trying each decoder's
 * CanHandle test in a fixed order, returning the first match.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.Scanning.PointStreamProtocol.Internal;

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Decoder
{
	internal static class DecoderFactory
	{
		internal static IPointStreamDecoder Create ( PointStreamScanLine line )
		{
			if ( line.IsEmpty )
			{
				throw new InvalidDataException ();
			}

			// Materialized once so every CanHandle check can index and re-read the same sections.
			var sections = PointStreamScanLine.EnumerateSections ( line.Buffer,  line.Header ).ToArray ();
			if ( LossyCumulativeSnappyDecoder.CanHandle ( sections ) )
			{
				return new LossyCumulativeSnappyDecoder ();
			}
			if ( SnappyCumulativeDecoder.CanHandle ( sections ) )
			{
				return new SnappyCumulativeDecoder ();
			}
			if ( SimpleTornadoDecoder.CanHandle ( sections ) )
			{
				return new SimpleTornadoDecoder ();
			}

			// No decoder matched; the message lists each section's compression and strategy in
			// section order.
			var compressions = sections.Select ( s => s.Compression ).ToArray ();
			var stategies = sections.Select ( s => s.Strategy ).ToArray ();

			var compress = string.Join ( ", ", compressions );
			var strategies = string.Join ( ", ", stategies );

			throw new NotSupportedException ( $"compression=[{compress}] strategies=[{strategies}]" );
		}
	}
}
