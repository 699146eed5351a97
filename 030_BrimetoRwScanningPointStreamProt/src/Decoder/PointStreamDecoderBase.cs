#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Plugins.Models;

#endregion Using Directives

namespace Brimeto.Rw.Scanning.PointStreamProtocol.Decoder
{
	public abstract class PointStreamDecoderBase : IPointStreamDecoder
	{
		#region Decoder functions

		/// <summary>
		/// Simple filter approach, only accept if tags are 0
		/// </summary>
		public Func<byte, bool> Filter { get; set; } = tags => tags == 0;

		/// <summary>
		/// Converts stream to raw float values, does not calculate 3D point coordinates,
		/// used for more custom cases where you need to manipulte the data more before converting
		/// e.g. when you just need the distance
		/// </summary>
		/// <param name="line">The scan line</param>
		public abstract IEnumerable<RawStreamPoint> EnumerateRawData ( PointStreamScanLine line );

		/// <summary>
		/// Enumerate only the valid scan points
		/// </summary>
		/// <param name="line">The scan line to decode.</param>
		[MethodImpl ( MethodImplOptions.AggressiveInlining )]
		public IEnumerable<RawScanPoint> EnumerateScanPoints ( PointStreamScanLine line )
			=> EnumerateScanPoints ( line, onlyValid: true, every: 1 );

		/// <summary>
		/// Enumerate the scan points
		/// </summary>
		/// <param name="line">The scan line to decode.</param>
		/// <param name="onlyValid">Skip filtered out points and points without reflectance or distance</param>
		[MethodImpl ( MethodImplOptions.AggressiveInlining )]
		public IEnumerable<RawScanPoint> EnumerateScanPoints ( PointStreamScanLine line, bool onlyValid )
			=> EnumerateScanPoints ( line, onlyValid, every: 1 );

		/// <summary>
		/// Enumerate the scan points
		/// </summary>
		/// <param name="line">The scan line to decode.</param>
		/// <param name="onlyValid">Skip filtered out points and points without reflectance or distance</param>
		/// <param name="every">1 = every single point, 2 = only every second.</param>
		[MethodImpl ( MethodImplOptions.AggressiveInlining )]
		public IEnumerable<RawScanPoint> EnumerateScanPoints ( PointStreamScanLine line, bool onlyValid, int every )
		{
			// Constant validation exists for every line, pull those to the outside.
			var header = line.Header;
			var lineIndex = ( int ) header.ProfileIndex;
			var t0 = header.FirstPointTimestamp;
			var dt = header.TimeBetweenPoints;

			var filter = this.Filter;

			var i = 0;
			foreach ( var rawPoint in this.EnumerateRawData ( line ) )
			{
				var ts = ( ( long ) ( ( t0 + ( i * dt ) ) * 1000d * 1000d ) );

				var reflectance = rawPoint.Reflection;
				var distance = rawPoint.Distance;
				var horAngle = rawPoint.HorAngle;
				var vertAngle = rawPoint.VerAngle;
				var valid = filter.Invoke ( rawPoint.FilterTag );

				if ( onlyValid && ( !valid || reflectance == 0 || distance <= 0 ) )
				{
					i++;
					continue;
				}

				if ( ++i % every != 0 )
				{
					continue;
				}

				if ( !valid )
				{
					// Rejected, toss the x, y, z back
					yield return new RawScanPoint ( ts, lineIndex, 0, 0, 0, 0 );
				}
				else
				{
					var sinH = Math.Sin ( horAngle );
					var cosH = Math.Cos ( horAngle );
					var sinV = Math.Sin ( vertAngle );
					var cosV = Math.Cos ( vertAngle );

					var x = ( float ) ( distance * sinV * cosH );
					var y = ( float ) ( distance * sinV * sinH );
					var z = ( float ) ( distance * cosV );

					yield return new RawScanPoint ( ts, lineIndex, x, y, z, reflectance );
				}
			}
		}

		/// <summary>
		/// This is the original way to correct the device x axis.
		/// </summary>
		public IReadOnlyDictionary<float, float> RecalculateDeviceCorrectionTable ( PointStreamScanLine line )
		{
			var result = new Dictionary<float, float> ( line.Header.NbPoints );
			foreach ( var it in this.EnumerateRawData ( line ) )
			{
				var horAngle = it.HorAngle;
				var verAngle = it.VerAngle;
				//x -> y
				var y = ( float ) Math.Atan ( Math.Tan ( horAngle ) * Math.Sin ( verAngle ) );
				result.Add ( key: verAngle, value: y );
			}
			return result;
		}

		#endregion Decoder functions
	}
}
