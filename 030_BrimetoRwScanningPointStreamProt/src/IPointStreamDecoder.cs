/*
 * Contract for decoding one PointStreamScanLine: raw stream points, scan points through overloads
 * with onlyValid and every arguments, and a recalculated correction table keyed by float, plus a
 * settable byte predicate.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Plugins.Models;

namespace Brimeto.Rw.Scanning.PointStreamProtocol
{
	public interface IPointStreamDecoder
	{
		Func<byte, bool> Filter { get; set; }

		IEnumerable<RawStreamPoint> EnumerateRawData(PointStreamScanLine line);
		IEnumerable<RawScanPoint> EnumerateScanPoints(PointStreamScanLine line);
		IEnumerable<RawScanPoint> EnumerateScanPoints(PointStreamScanLine line, bool onlyValid);
		IEnumerable<RawScanPoint> EnumerateScanPoints(PointStreamScanLine line, bool onlyValid, int every);
		IReadOnlyDictionary<float, float> RecalculateDeviceCorrectionTable(PointStreamScanLine line);
	}
}
