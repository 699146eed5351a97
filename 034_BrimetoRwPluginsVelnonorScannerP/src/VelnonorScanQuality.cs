/*
 * Builds a scan quality preset from three VELNONOR settings and rejects Unknown values. It hands
 * SimpleScanQuality a technical name, the point spacing at distance 5, a mirror frequency, and the
 * movement speed that gives a spacing of 0.01. Every derived number uses the integer values of the
 * enums.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin
{
	public class VelnonorScanQuality : SimpleScanQuality
	{
		private readonly VelnonorScanResolution _scanResolution;
		private readonly VelnonorScanRate _scanRate;
		private readonly VelnonorNoiseCompression _noiseCompression;

		public VelnonorScanQuality(VelnonorScanResolution resolution, VelnonorScanRate scanRate, VelnonorNoiseCompression noiseCompression, string xPath)
			: base(
				CreateTechnicalName(resolution, scanRate, noiseCompression), xPath,
				CalcPointResolutionAtDistance(resolution, noiseCompression, 5.0),
				CalcMirrorFrequency(resolution, scanRate),
				CalcMovementSpeedForSpacing(resolution, scanRate, noiseCompression, 0.01))
		{
			// These checks run after the base constructor, whose arguments have already been
			// computed from these same values.
			if (resolution == VelnonorScanResolution.Res_Unknown)
			{
				throw new ArgumentOutOfRangeException(nameof(resolution));
			}

			if (scanRate == VelnonorScanRate.SR_Unknown)
			{
				throw new ArgumentOutOfRangeException(nameof(scanRate));
			}

			if (noiseCompression == VelnonorNoiseCompression.NC_Unknown)
			{
				throw new ArgumentOutOfRangeException(nameof(noiseCompression));
			}

			_scanResolution = resolution;
			_scanRate = scanRate;
			_noiseCompression = noiseCompression;
		}

		public VelnonorScanResolution Resolution
		{
			get { return _scanResolution; }
		}

		public VelnonorScanRate ScanRate
		{
			get { return _scanRate; }
		}

		public VelnonorNoiseCompression NoiseCompression
		{
			get { return _noiseCompression; }
		}

		private static string CreateTechnicalName(
			VelnonorScanResolution resolution, VelnonorScanRate scanRate, VelnonorNoiseCompression noiseCompression)
		{
			// Values 4, 1 and 1 give "Res: 4 / MR: 1 / NC: 1", and the invariant culture keeps the
			// name the same on every locale.
			return string.Format(
				CultureInfo.InvariantCulture, "Res: {0} / MR: {1} / NC: {2}", (int) resolution, (int) scanRate,
				(int) noiseCompression);
		}

		private static double CalcPointResolutionAtDistance(
			VelnonorScanResolution resolution, VelnonorNoiseCompression noiseCompression, double distance)
		{
			// With resolution 4 and compression 1 this is 10240, so at distance 5 the result is
			// 5·tan(2π/10240) ≈ 0.0031.
			double pointsPerTurn = 40960.0 / ((int) resolution*(int) noiseCompression);
			return distance*Math.Tan(2.0*Math.PI/pointsPerTurn);
		}

		private static double CalcMirrorFrequency(VelnonorScanResolution resolution, VelnonorScanRate scanRate)
		{
			// With rate 1 and resolution 4 the result is 122000 / (40960/4) ≈ 11.9.
			double pointRate = (int) scanRate*122000;
			double pointsPerTurn = 40960.0/(int) resolution;
			return pointRate/pointsPerTurn;
		}

		private static double CalcMovementSpeedForSpacing(
			VelnonorScanResolution resolution, VelnonorScanRate scanRate, VelnonorNoiseCompression noiseCompression, double spacing)
		{
			double pointRate = (int) scanRate*122000;
			double pointsPerTurn = 40960.0/((int) resolution*(int) noiseCompression);
			// This also divides by the compression value squared: rate 1, resolution 4 and
			// compression 2 give 122000 / 5120 / 4 ≈ 5.96, and times a spacing of 0.01 that is
			// about 0.06.
			double lineRate = pointRate/pointsPerTurn/Math.Pow((int) noiseCompression, 2.0);
			return spacing*lineRate;
		}
	}
}
