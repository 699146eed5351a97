/*
 * Aligns scanned points that carry reflection values to a coloured shape by repeating a weighted
 * closest-point fit. Each SingleStep maps every source point through the accumulated Rotation and
 * Translation and asks the shape for the closest point of matching intensity and a weight. It then
 * refines the transform, either as a rigid motion or as a translation only. Rotation, Translation,
 * IterationCount and Correspondence carry the state between steps, and the caller repeats
 * SingleStep until satisfied or until it returns false.
 */
using System;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.PatternMatching.ColoredShapes
{
	public class IterativeClosestShape2D
	{
		/// <summary>
		/// Diagonal (1, -1) matrix, used to flip one axis when the fitted transform comes out as a
		/// reflection.
		/// </summary>
		private static readonly Matrix2D InvertLastCol = new Matrix2D(1, 0,
			0, -1);

		private readonly ScanPoint2D[] _sourcePoints;

		/// <summary>
		/// Gets the shape to be matched against.
		/// </summary>
		/// <value>The shape.</value>
		public IColoredShape2D Shape { get; }

		/// <summary>
		/// Gets a value indicating whether the matcher shold rotate or not.
		/// </summary>
		/// <value><c>true</c> if the matcher should rotate; otherwise, <c>false</c>.</value>
		public bool ShouldRotate { get; }

		public int IterationCount { get; private set; }

		public double Correspondence { get; private set; }

		public Matrix2D Rotation { get; private set; }
		public Vector2D Translation { get; private set; }

		public IterativeClosestShape2D(IColoredShape2D shape, ScanPoint2D[] sourcePoints, bool shouldRotate)
		{
			// At least three points are required, which also keeps the division in SingleStep away
			// from zero.
			if (sourcePoints == null || sourcePoints.Length < 3)
			{
				throw new ArgumentException("not enough source points");
			}

			Shape = shape;
			ShouldRotate = shouldRotate;
			_sourcePoints = sourcePoints;
			Rotation = Matrix2D.Identity;
			Translation = new Vector2D(0.0, 0.0);
		}

		#region Icp stepping

		public bool SingleStep()
		{
			double sumOfWeights;
			double sumOfCorrespondence;
			var matches = MatchClosestPoints(out sumOfWeights, out sumOfCorrespondence);
			// Mean correspondence per source point, between 0 and 1. It is set before the weight
			// check, so it is current even when no update follows.
			Correspondence = sumOfCorrespondence / matches.Length;
			// With practically no total weight no centroid can be formed. The step counts as at
			// least one iteration and returns false to end the loop.
			if (sumOfWeights <= 0.0000000001)
			{
				IterationCount = Math.Max(IterationCount, 1);
				return false;
			}

			if (ShouldRotate)
			{
				UpdateRidigMotion(matches, sumOfWeights);
			}
			else
			{
				UpdateRidigTranslation(matches, sumOfWeights);
			}

			return true;
		}

		internal Match2D[] MatchClosestPoints(out double sumOfWeights, out double sumOfCorrespondence)
		{
			var n = _sourcePoints.Length;
			var matches = new Match2D[n];
			sumOfWeights = 0.0;
			sumOfCorrespondence = 0.0;
			for (var i = 0; i < n; i++)
			{
				var ptSrc = _sourcePoints[i];
				// Points are matched in their current estimated position, so each step refines the
				// previous result.
				var pt = Rotation * ptSrc.Point2D + Translation;

				double weight;
				double correspondence;
				var matchedReference = Shape.GetClosestPointOfMatchingIntensity(pt, ptSrc.Reflection, out weight, out correspondence);
				sumOfWeights += weight;
				sumOfCorrespondence += correspondence;

				matches[i] = new Match2D(pt, matchedReference, weight);
			}

			return matches;
		}

		/// <summary>
		/// Writes one tab-separated line per match: source X and Y, the displacement toward the
		/// reference scaled by its share of the total weight, and the cosine to the X axis mapped
		/// from -1..1 to 0..1. Matches with a tiny share or a tiny displacement are skipped.
		/// </summary>
		internal void WriteVectorFieldToFile(string filename)
		{
			using (var sw = new StreamWriter(filename))
			{
				double sumOfWeights;
				double sumOfCorrespondence;
				foreach (var match in MatchClosestPoints(out sumOfWeights, out sumOfCorrespondence))
				{
					var src = match.Src;
					var normalizedWeight = match.Weight / sumOfWeights;
					var different = new Vector2D(match.Src, match.Reference);

					if (normalizedWeight < 0.0001)
					{
						continue;
					}

					if (different.Length() < 0.0001)
					{
						continue;
					}

					different *= normalizedWeight;
					var dp = Vector2D.DotProductNormalized(Vector2D.XAxis, different);
					var line = String.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:F4}\t{1:F4}\t{2:F4}\t{3:F4}\t{4:F4}",
						src.X, src.Y, different.X, different.Y, (dp + 1) / 2.0
					);
					sw.WriteLine(line);
				}
			}
		}

		internal void UpdateRidigMotion(Match2D[] matches, double sumOfWeights)
		{
			#region 2D

			// Weighted centroids of the matched source and reference points, using weights
			// normalised to sum to one.
			var averageSrc = new Point2D();
			var averageReference = new Point2D();

			var n = matches.Length;
			for (var i = 0; i < n; i++)
			{
				var match = matches[i];
				var normalizedWeight = match.Weight / sumOfWeights;
				averageSrc += match.Src * normalizedWeight;
				averageReference += match.Reference * normalizedWeight;
			}

			// Cross-covariance built from raw weights. The common factor 1/sumOfWeights would only
			// scale it uniformly and would not change the singular vectors used below.
			double covariance_00 = 0.0;
			double covariance_01 = 0.0;
			double covariance_10 = 0.0;
			double covariance_11 = 0.0;
			for (var i = 0; i < n; i++)
			{
				var match = matches[i];
				var relSrc = match.Src - averageSrc;
				var relReference = match.Reference - averageReference;
				var weight = match.Weight;
				covariance_00 += relSrc.X * weight * relReference.X;
				covariance_01 += relSrc.X * weight * relReference.Y;
				covariance_10 += relSrc.Y * weight * relReference.X;
				covariance_11 += relSrc.Y * weight * relReference.Y;
			}

			var svd = new SVD(new[]
			{
				new[] {covariance_00, covariance_01},
				new[] {covariance_10, covariance_11}
			});

			var v = new Matrix2D(svd.V);
			var uT = new Matrix2D(svd.U).Transpose();
			// The step's rotation is taken from the singular value decomposition as V times U
			// transposed.
			var rotation = v * uT;

			// A negative determinant means a reflection rather than a rotation; negating the last
			// column of V turns it into a proper rotation.
			if (rotation.Determinant() < 0.0)
			{
				rotation = v * InvertLastCol * uT;
			}
			var translation = new Vector2D(rotation * averageSrc, averageReference);

			// The step's rotation is multiplied onto the accumulated one. The accumulated
			// translation is rotated by the step, and the offset from the rotated source centroid
			// to the reference centroid is added to it.
			Rotation = Rotation * rotation;
			Translation = rotation * Translation + translation;
			#endregion

			IterationCount++;
		}

		/// <summary>
		/// Uses the same weighted centroids as the rigid case but applies only their offset,
		/// leaving Rotation unchanged.
		/// </summary>
		internal void UpdateRidigTranslation(Match2D[] matches, double sumOfWeights)
		{
			#region Translatory 
			var averageSrc = new Point2D();
			var averageReference = new Point2D();

			var n = matches.Length;
			for (var i = 0; i < n; i++)
			{
				var match = matches[i];
				var normalizedWeight = match.Weight / sumOfWeights;
				averageSrc += match.Src * normalizedWeight;
				averageReference += match.Reference * normalizedWeight;
			}

			var translation = new Vector2D(averageSrc, averageReference);
			Translation += translation;
			#endregion

			IterationCount++;
		}

		#endregion
	}
}
