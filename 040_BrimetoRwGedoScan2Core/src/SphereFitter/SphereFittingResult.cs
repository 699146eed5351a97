/*
 * Immutable result of a sphere fit: the centre with per-axis standard deviations, the radius with
 * its standard deviation, and a flag naming the method that produced it.
 */
using System;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.SphereFitter
{
	public class SphereFittingResult
	{
		public SphereFittingResult(bool ransac, Point3D center, Vector3D sigmaCenter, double radius, double sigmaRadius)
		{
			Ransac = ransac;
			Center = center;
			SigmaCenter = sigmaCenter;
			Radius = radius;
			SigmaRadius = sigmaRadius;
		}


		/// <summary>
		/// True from AdjustByRansac, false from AdjustWithWeightReduction; ToString prints it as
		/// the algorithm name.
		/// </summary>
		public bool Ransac { get; }

		public Point3D Center { get; }

		public double CenterX => Center.X;
		public double CenterY => Center.Y;
		public double CenterZ => Center.Z;

		public Vector3D SigmaCenter { get; }

		public double SigmaCenterX => SigmaCenter.X;
		public double SigmaCenterY => SigmaCenter.Y;
		public double SigmaCenterZ => SigmaCenter.Z;

		public double Radius { get; }
		public double SigmaRadius { get; }


		public override string ToString()
		{
			return String.Format("c={0} +- {1}² with radius {2:F3} +- {3:F3} (alg={4})", Center, SigmaCenter, Radius, SigmaRadius, Ransac ? "ransac" : "Weight Reduction");
		}
	}
}
