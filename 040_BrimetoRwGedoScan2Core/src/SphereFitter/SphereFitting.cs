/*
 * Fits a sphere to 3D points, with the radius either estimated or fixed, and reports the centre,
 * the radius and their standard deviations. Both public methods first get approximate values by
 * solving the exact sphere through four randomly drawn points (CalcApproxValues via
 * SolveAndInvert). They then refine these with weighted least-squares steps (AdjustSphere via
 * Cholin), which update the shared centre, radius, residual, weight and active-flag fields in
 * place. AdjustByRansac keeps the four-point sample that agrees with most points and drops the
 * rest. AdjustWithWeightReduction averages ten samples, shrinks the weights of large residuals,
 * then drops points beyond three sigma. One instance holds one fit state, so a second call
 * continues from the flags and values the first left behind.
 */
using System;
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.SphereFitter
{
	public class SphereFitting
	{
		/// <summary>
		/// Convergence threshold on the sum of the absolute corrections of all unknowns in one
		/// AdjustSphere step.
		/// </summary>
		private const double LimitSumDeltaUnk = 1E-5;
		/// <summary>
		/// Reaching this iteration count ends the refinement as a failure, even if that last step
		/// converged.
		/// </summary>
		private const int MaxIterations = 10;

		private readonly double[] _pEast;
		private readonly double[] _pNorth;
		private readonly double[] _pElev;

		/// <summary>
		/// False only for the known-radius constructor; the radius then stays fixed and the
		/// adjustment has three unknowns instead of four.
		/// </summary>
		private readonly bool _adjustRadius;
		private readonly Random _rand;
		/// <summary>
		/// Inactive points are left out of the normal equations and sigma0; nothing sets a flag
		/// back to true.
		/// </summary>
		private readonly bool[] _active;
		/// <summary>
		/// Current four-point sample, written by SelectFourPoints and read by CalcApproxValues.
		/// </summary>
		private readonly int[] _indiceesFourPoints = new int[4];
		private readonly double[] _weight;
		/// <summary>
		/// Residual (distance to centre minus radius) from the latest AdjustSphere; inactive points
		/// keep their last value.
		/// </summary>
		private readonly double[] _resid;

		/// <summary>
		/// When true, Cholin also inverts the normal matrix so AdjustSphere can derive the sigma
		/// values.
		/// </summary>
		private bool _invert;
		/// <summary>
		/// A-posteriori standard deviation of unit weight from the latest AdjustSphere, used to
		/// scale reweighting and deactivation.
		/// </summary>
		private double _sigma0;

		private double _centerEast = double.NaN;
		private double _centerElev = double.NaN;
		private double _centerNorth = double.NaN;
		private double _radius = double.NaN;
		private double _sigmaEast = double.NaN;
		private double _sigmaElev = double.NaN;
		private double _sigmaNorth = double.NaN;
		private double _sigmaRadius = double.NaN;
		private double _sigmaRadiusApriori = double.NaN;
		private double _sumDeltaUnk;


		/// <summary>
		/// Every point starts active with weight 1.
		/// </summary>
		public SphereFitting(IList<Point3D> points)
		{
			_adjustRadius = true;
			_rand = new Random();

			var pointCount = points.Count;
			_pEast = new double[pointCount];
			_pNorth = new double[pointCount];
			_pElev = new double[pointCount];
			_active = new bool[pointCount];
			_weight = new double[pointCount];
			_resid = new double[pointCount];

			for (var i = 0; i < pointCount; i++)
			{
				var point = points[i];
				_pEast[i] = point.X;
				_pNorth[i] = point.Y;
				_pElev[i] = point.Z;
				_active[i] = true;
				_weight[i] = 1;
			}
		}

		/// <summary>
		/// CalcApproxValues then only computes the centre, and AdjustSphere never changes the
		/// radius.
		/// </summary>
		public SphereFitting(double knownRadius, IList<Point3D> points) : this(points)
		{
			_adjustRadius = false;
			_radius = knownRadius;
		}


		/// <summary>
		/// sigmaRadiusApriori is the tolerance on |distance − radius| for a point to count as an
		/// inlier. The number of trials is 40% of the point count, e.g. 100 points give 40 trials.
		/// Returns false when the best sample fits fewer than half the points, when a normal system
		/// is singular, or when there is no convergence within MaxIterations.
		/// </summary>
		public bool AdjustByRansac(double sigmaRadiusApriori, out SphereFittingResult result)
		{
			_sigmaRadiusApriori = sigmaRadiusApriori;

			var pointCount = _pEast.Length;
			var iMax = (int) (pointCount * 0.4);

			// The indices of every trial are kept so the winning sample can be solved again after
			// the loop.
			var i1Buf = new int[pointCount];
			var i2Buf = new int[pointCount];
			var i3Buf = new int[pointCount];
			var i4Buf = new int[pointCount];

			var nMax = -1;
			var nMaxCount = 0;

			for (var i = 0; i < iMax; i++)
			{
				SelectFourPoints();
				i1Buf[i] = _indiceesFourPoints[0];
				i2Buf[i] = _indiceesFourPoints[1];
				i3Buf[i] = _indiceesFourPoints[2];
				i4Buf[i] = _indiceesFourPoints[3];

				CalcApproxValues();
				var n = CountPointsWithinLimit();
				// Strict comparison keeps the earliest trial among equal counts.
				if (n > nMaxCount)
				{
					nMaxCount = n;
					nMax = i;
				}
			}

			// E.g. with 100 points at least 50 must lie within the tolerance.
			if (nMaxCount / (double) pointCount < 0.5)
			{
				result = null;
				return false;
			}

			_indiceesFourPoints[0] = i1Buf[nMax];
			_indiceesFourPoints[1] = i2Buf[nMax];
			_indiceesFourPoints[2] = i3Buf[nMax];
			_indiceesFourPoints[3] = i4Buf[nMax];

			// Recomputes the winning centre and radius, which later trials overwrote, before
			// inliers are chosen from them.
			CalcApproxValues();
			DeactivatePointsRansac();
			// Every step inverts, so the sigmas always belong to the last step.
			_invert = true;

			for (var iter = 1; ; iter++)
			{
				if (!AdjustSphere())
					break;

				if (iter != MaxIterations)
				{
					if (!(_sumDeltaUnk < LimitSumDeltaUnk))
						continue;

					var center = new Point3D(_centerEast, _centerNorth, _centerElev);
					var cov = new Vector3D(_sigmaEast, _sigmaNorth, _sigmaElev);
					result = new SphereFittingResult(true, center, cov, _radius, _sigmaRadius);
					return true;
				}

				break;
			}

			result = null;
			return false;
		}

		/// <summary>
		/// Solves random four-point samples until ten succeed or 50 have been tried, and starts the
		/// refinement from their mean; fewer than ten successes return false.
		/// </summary>
		public bool AdjustWithWeightReduction(out SphereFittingResult result)
		{
			double eastSum = 0, northSum = 0, elevSum = 0, rSum = 0;
			var doLoop = false;
			int numCalc = 0, numOk = 0;

			do
			{
				SelectFourPoints();
				var brMath = CalcApproxValues();

				++numCalc;
				if (brMath)
				{
					eastSum += _centerEast;
					northSum += _centerNorth;
					elevSum += _centerElev;

					if (_adjustRadius)
						rSum += _radius;

					++numOk;
				}

				if (numOk == 10 || numCalc == 50)
					doLoop = true;
			}
			while (!doLoop);

			if (numOk < 10)
			{
				result = null;
				return false;
			}

			// Dividing by 10 is exact because only numOk == 10 reaches this point.
			_centerEast = eastSum / 10;
			_centerNorth = northSum / 10;
			_centerElev = elevSum / 10;

			if (_adjustRadius)
				_radius = rSum / 10.0;

			// Two plain steps run first. Weights are reduced after the second step and after each
			// of the next two. The step after that deactivates points beyond three sigma, resets
			// the weights and switches on inversion; steps then continue until convergence or
			// MaxIterations. Setting iter to 0 restarts the count for each phase.
			var phase = 0;
			_invert = false;

			for (var iter = 1; ; iter++)
			{
				if (!AdjustSphere())
					break;

				// Deactivation uses the residuals and sigma0 of this step, which was computed with
				// the reduced weights.
				if (phase == 1 && iter == 3)
				{
					DeactivatePoints();
					phase = 2;
					iter = 0;
					_invert = true;
				}
				else
				{
					if (phase == 0 && iter == 2)
					{
						phase = 1;
						iter = 0;
					}

					if (phase == 1)
						ReduceWeights();

					if (phase >= 2)
					{
						if (iter != MaxIterations)
						{
							if (!(_sumDeltaUnk < LimitSumDeltaUnk))
								continue;

							var center = new Point3D(_centerEast, _centerNorth, _centerElev);
							var cov = new Vector3D(_sigmaEast, _sigmaNorth, _sigmaElev);
							result = new SphereFittingResult(false, center, cov, _radius, _sigmaRadius);
							return true;
						}

						break;
					}
				}
			}

			result = null;
			return false;
		}

		/// <summary>
		///     Resolves NORMAL System and Calculation of inverse Matrix
		/// </summary>
		/// <param name="nMat">Matrix</param>
		/// <param name="nVec">Unknown Vector</param>
		/// <param name="nUnkowns">Degrees of freedom</param>
		/// <param name="invert">Calculation of inverse Matrix</param>
		/// <param name="nInvMat">Inverse Matrix</param>
		/// <param name="xVec">Result Vector x</param>
		/// <returns>0=OK</returns>
		private static int SolveAndInvert(double[,] nMat, double[] nVec, int nUnkowns, bool invert, ref double[,] nInvMat, ref double[] xVec)
		{
			// Gaussian elimination with full pivoting. Row swaps move matrix rows and right-hand
			// side together. Column swaps reorder the unknowns; ind records this and it is undone
			// at the end. nMat and nVec are overwritten. Returns -1 when the largest remaining
			// entry is below 1e-20, e.g. for four coplanar points, whose rows [1, x, y, z] are
			// linearly dependent.
			int i, j, k, icbuf;
			var maxr = 0;
			var maxc = 0;
			double dbuf;
			// Size comes from the array; only the leading nUnkowns block is used.
			var dim = nMat.GetUpperBound(0) + 1;
			var invM = new double[dim, dim];
			var ind = new int[dim];

			for (i = 0; i < dim; i++)
			{
				xVec[i] = 0;
				ind[i] = i;

				for (j = 0; j < dim; j++)
					invM[i, j] = 0;
			}

			// The identity undergoes the same row operations, turning into the inverse when invert
			// is set.
			for (i = 0; i < nUnkowns; i++)
				invM[i, i] = 1;

			for (k = 0; k < nUnkowns - 1; k++)
			{
				// search maximum in sub matrix
				var max = 0.0d;

				for (i = k; i < nUnkowns; i++)
					for (j = k; j < nUnkowns; j++)
						if (Math.Abs(nMat[i, j]) > max)
						{
							max = Math.Abs(nMat[i, j]);
							maxr = i;
							maxc = j;
						}

				if (max < 1e-20)
					return -1; // Singular matrix

				// exchange rows?
				if (maxr != k)
				{
					for (j = 0; j < nUnkowns; j++)
					{
						dbuf = nMat[k, j];
						nMat[k, j] = nMat[maxr, j];
						nMat[maxr, j] = dbuf;

						if (invert)
						{
							dbuf = invM[k, j];
							invM[k, j] = invM[maxr, j];
							invM[maxr, j] = dbuf;
						}
					}

					dbuf = nVec[k];
					nVec[k] = nVec[maxr];
					nVec[maxr] = dbuf;
				}

				// exchange cols?
				if (maxc != k)
				{
					for (i = 0; i < nUnkowns; i++)
					{
						dbuf = nMat[i, k];
						nMat[i, k] = nMat[i, maxc];
						nMat[i, maxc] = dbuf;
					}

					icbuf = ind[k];
					ind[k] = ind[maxc];
					ind[maxc] = icbuf;
				}

				// absorption
				var k1 = k + 1;

				// Entries left of k1 are not cleared, because back insertion only reads the upper
				// triangle.
				for (i = k1; i < nUnkowns; i++)
				{
					dbuf = nMat[i, k] / nMat[k, k];
					nVec[i] = nVec[i] - dbuf * nVec[k];

					if (invert)
						for (j = 0; j < nUnkowns; j++)
							invM[i, j] = invM[i, j] - dbuf * invM[k, j];

					for (j = k1; j < nUnkowns; j++)
						nMat[i, j] = nMat[i, j] - dbuf * nMat[k, j];
				}
			} // for k

			if (Math.Abs(nMat[nUnkowns - 1, nUnkowns - 1]) < 1e-20)
				return -1; // Singular matrix

			// back insertion
			for (k = 0; k < nUnkowns; k++)
			{
				// Back substitution runs from the last row upwards over the pivoted order.
				i = nUnkowns - k - 1;
				dbuf = 0.0d;

				for (j = i; j < nUnkowns; j++)
					if (j != i)
						dbuf += xVec[j] * nMat[i, j];

				xVec[i] = (nVec[i] - dbuf) / nMat[i, i];

				if (invert)
				{
					for (icbuf = 0; icbuf < nUnkowns; icbuf++)
					{
						dbuf = 0.0d;

						for (j = i; j < nUnkowns; j++)
							if (j != i)
								dbuf += invM[j, icbuf] * nMat[i, j];

						invM[i, icbuf] = (invM[i, icbuf] - dbuf) / nMat[i, i];
					}
				}
			} // for k

			// sort vector
			for (i = 0; i < nUnkowns; i++)
			{
				// ind maps each pivoted position back to its original unknown; nVec serves as
				// scratch.
				j = ind[i];
				nVec[j] = xVec[i];
			}

			for (i = 0; i < nUnkowns; i++)
				xVec[i] = nVec[i];

			if (invert)
				for (i = 0; i < nUnkowns; i++)
				{
					k = ind[i];

					for (j = 0; j < nUnkowns; j++)
						nInvMat[k, j] = invM[i, j];
				}

			return 0;
		}

		/// <summary>
		///     Resolves NORMAL System and Calculation of inverse Matrix
		/// </summary>
		/// <param name="nMat">Matrix</param>
		/// <param name="nVec">Unknown Vector</param>
		/// <param name="nUnknowns">Degrees of freedom</param>
		/// <param name="invert">Calculation of inverse Matrix</param>
		/// <returns>0=OK</returns>
		private static int Cholin(double[,] nMat, double[] nVec, int nUnknowns, bool invert)
		{
			// Cholesky factorisation N = RᵀR, stored in the upper triangle and reading only that
			// triangle. The same pass runs forward substitution Rᵀy = nVec. Returns -1 when a
			// diagonal term drops below 1e-30, i.e. the matrix is not numerically positive
			// definite.
			for (var i = 0; i < nUnknowns; i++)
			{
				var summe = nMat[i, i];

				if (i > 0)
					for (var j = 0; j < i; j++)
						summe -= nMat[j, i] * nMat[j, i];

				if (summe < 1e-30)
					return -1;

				nMat[i, i] = Math.Sqrt(summe);

				if (i < nUnknowns - 1)
					for (var q = i + 1; q < nUnknowns; q++)
					{
						summe = nMat[i, q];

						if (i > 0)
							for (var j = 0; j < i; j++)
								summe -= nMat[j, i] * nMat[j, q];

						nMat[i, q] = summe / nMat[i, i];
					}

				summe = nVec[i];

				if (i > 0)
					for (var j = 0; j < i; j++)
						summe -= nMat[j, i] * nVec[j];

				nVec[i] = summe / nMat[i, i];
			}

			// Back substitution R x = y leaves the solution in nVec.
			for (var i = 0; i < nUnknowns; i++)
			{
				var nr = nUnknowns - i - 1;
				var k = nr + 1;
				var summe = nVec[nr];

				if (i > 0)
					for (var j = k; j < nUnknowns; j++)
						summe -= nMat[nr, j] * nVec[j];

				nVec[nr] = summe / nMat[nr, nr];
			}

			if (!invert)
				return 0;

			// R's diagonal is saved because the inversion overwrites it. First the lower triangle
			// receives the inverse of Rᵀ column by column; then R X = that inverse is solved
			// bottom-up, giving N⁻¹ in the lower triangle.
			var buf = new double[nUnknowns];

			for (var i = 0; i < nUnknowns; i++)
				buf[i] = nMat[i, i];

			for (var q = 0; q < nUnknowns; q++)
				for (var i = q; i < nUnknowns; i++)
				{
					double summe;
					if (i == q)
						summe = 1;
					else
					{
						summe = 0;

						for (var j = q; j < i; j++)
							summe -= nMat[j, i] * nMat[j, q];
					}

					nMat[i, q] = summe / buf[i];
				}

			for (var q = 0; q < nUnknowns; q++)
			{
				var i2 = nUnknowns + q;

				for (var i = q; i < nUnknowns; i++)
				{
					var nr = i2 - i - 1;
					var summe = nMat[nr, q];

					if (i > q)
					{
						var k = nr + 1;

						for (var j = k; j < nUnknowns; j++)
							summe -= nMat[nr, j] * nMat[j, q];
					}

					nMat[nr, q] = summe / buf[nr];
				}
			}

			// Mirroring leaves the full symmetric inverse in nMat, whose diagonal AdjustSphere
			// reads.
			for (var i = 0; i < nUnknowns; i++)
			for (var q = 0; q < i; q++)
				nMat[q, i] = nMat[i, q];

			return 0;
		}

		/// <summary>
		/// Draws four mutually distinct indices, redrawing each until it differs from those before.
		/// </summary>
		private void SelectFourPoints()
		{
			var nRange = _pEast.Length;
			var n1 = (int) (_rand.NextDouble() * nRange);
			_indiceesFourPoints[0] = n1;
			var bCont = false;

			int n2;

			do
			{
				n2 = (int) (_rand.NextDouble() * nRange);
				if (n2 != n1) bCont = true;
			}
			while (!bCont);

			_indiceesFourPoints[1] = n2;
			bCont = false;

			int n3;

			do
			{
				n3 = (int) (_rand.NextDouble() * nRange);
				if (n3 != n1 && n3 != n2) bCont = true;
			}
			while (!bCont);

			_indiceesFourPoints[2] = n3;
			bCont = false;

			int n4;

			do
			{
				n4 = (int) (_rand.NextDouble() * nRange);
				if (n4 != n1 && n4 != n2 && n4 != n3) bCont = true;
			}
			while (!bCont);

			_indiceesFourPoints[3] = n4;
		}

		/// <summary>
		/// With a fixed radius the comparison uses the known radius.
		/// </summary>
		private int CountPointsWithinLimit()
		{
			var pointCount = _pEast.Length;
			var count = 0;

			for (var i = 0; i < pointCount; i++)
			{
				var de = _pEast[i] - _centerEast;
				var dn = _pNorth[i] - _centerNorth;
				var dh = _pElev[i] - _centerElev;

				var bRad = Math.Sqrt(de * de + dn * dn + dh * dh);

				if (Math.Abs(_radius - bRad) < _sigmaRadiusApriori)
					count++;
			}

			return count;
		}

		/// <summary>
		/// A sphere satisfies x²+y²+z² + D + Ex + Fy + Gz = 0, which is linear in D..G. Each
		/// sampled point gives one row. The centre is −(E,F,G)/2 and r² = |centre|² − D; e.g.
		/// centre (1,0,0) with radius 1 gives E = −2, D = 0, r² = 1. Returns false when the system
		/// is singular or r² ≤ 0; in the latter case the centre fields have already changed.
		/// </summary>
		private bool CalcApproxValues()
		{
			var nMat = new double[4, 4];
			var nVec = new double[4];
			var nInvMat = new double[4, 4];
			var xVec = new double[4];

			for (var pc = 0; pc < 4; pc++)
			{
				var i = _indiceesFourPoints[pc];

				nMat[pc, 0] = 1;
				nMat[pc, 1] = _pEast[i];
				nMat[pc, 2] = _pNorth[i];
				nMat[pc, 3] = _pElev[i];

				nVec[pc] = -(_pEast[i] * _pEast[i] + _pNorth[i] * _pNorth[i] + _pElev[i] * _pElev[i]);
			}

			var nOk = SolveAndInvert(nMat, nVec, 4, false, ref nInvMat, ref xVec);

			if (nOk == 0)
			{
				_centerEast = -xVec[1] / 2.0;
				_centerNorth = -xVec[2] / 2.0;
				_centerElev = -xVec[3] / 2.0;

				if (_adjustRadius)
				{
					var term = _centerEast * _centerEast + _centerNorth * _centerNorth + _centerElev * _centerElev - xVec[0];

					if (term > 0)
						_radius = Math.Sqrt(term);
					else
						return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// A weight is multiplied by (sigma0/residual)² when |residual| &gt; sigma0, with a floor
		/// of 1e-8, and reset to 1 otherwise. Repeated calls compound: a residual of 2·sigma0 gives
		/// ×0.25 each time. A zero residual gives an infinite ratio and so weight 1.
		/// </summary>
		private void ReduceWeights()
		{
			var pointCount = _pEast.Length;

			for (var i = 0; i < pointCount; i++)
			{
				var n = Math.Abs(_sigma0 / _resid[i]);

				if (n < 1)
				{
					var w = _weight[i] * (n * n);

					if (w < 1e-8)
						w = 1e-8;

					_weight[i] = w;
				}
				else
					_weight[i] = 1;
			}
		}

		/// <summary>
		/// Resets all weights to 1 and drops points whose residual exceeds three sigma0; e.g. with
		/// sigma0 = 0.001, a residual of 0.004 is dropped.
		/// </summary>
		private void DeactivatePoints()
		{
			var pointCount = _pEast.Length;

			for (var i = 0; i < pointCount; i++)
			{
				_weight[i] = 1;

				if (Math.Abs(_resid[i]) / _sigma0 > 3.0)
					_active[i] = false;
			}
		}

		/// <summary>
		/// One Gauss-Newton step for the observation "distance to centre = radius". The radius
		/// stands in for the distance in the direction cosines. Corrections are added to the centre
		/// and radius. Residuals and sigma0 are then recomputed at the new values.
		/// </summary>
		private bool AdjustSphere()
		{
			var m = 3;

			if (_adjustRadius)
				++m;

			var nMat = new double[m, m];
			var nVec = new double[m];
			var n = 0;

			for (var i = 0; i < m; i++)
			{
				nVec[i] = 0.0;

				for (var j = 0; j < m; j++)
					nMat[i, j] = 0.0;
			}

			var pointCount = _pEast.Length;

			for (var i = 0; i < pointCount; i++)
				if (_active[i])
				{
					n++;

					var de = _pEast[i] - _centerEast;
					var dn = _pNorth[i] - _centerNorth;
					var dh = _pElev[i] - _centerElev;

					var nVal = new double[4];
					nVal[0] = -de / _radius;
					nVal[1] = -dn / _radius;
					nVal[2] = -dh / _radius;

					if (_adjustRadius)
						nVal[3] = -1.0;

					var f = _radius - Math.Sqrt(de * de + dn * dn + dh * dh);
					var weight = _weight[i];

					for (var j = 0; j < m; j++)
					{
						for (var k = 0; k < m; k++)
							nMat[j, k] += nVal[j] * weight * nVal[k];

						nVec[j] += nVal[j] * weight * f;
					}
				}

			var nOk = Cholin(nMat, nVec, m, _invert);

			if (nOk < 0)
				return false;

			_centerEast += nVec[0];
			_centerNorth += nVec[1];
			_centerElev += nVec[2];

			if (_adjustRadius)
				_radius += nVec[3];

			// Convergence measure for the callers, e.g. corrections 4e-6, 3e-6, 2e-6 and 0 sum to
			// 9e-6 < 1e-5.
			_sumDeltaUnk = 0.0;

			for (var i = 0; i < m; i++)
				_sumDeltaUnk += Math.Abs(nVec[i]);

			_sigma0 = 0.0;

			for (var i = 0; i < pointCount; i++)
				if (_active[i])
				{
					var de = _pEast[i] - _centerEast;
					var dn = _pNorth[i] - _centerNorth;
					var dh = _pElev[i] - _centerElev;

					var rad = Math.Sqrt(de * de + dn * dn + dh * dh);
					var res = rad - _radius;
					_resid[i] = res;
					_sigma0 += _weight[i] * (res * res);
				}

			// Needs more active points than unknowns for a finite, positive degree of freedom.
			_sigma0 = Math.Sqrt(_sigma0 / (n - m));

			if (!_invert)
				return true;

			// After an inverting Cholin, nMat holds N⁻¹, so each sigma is sigma0·√(diagonal).
			_sigmaEast = _sigma0 * Math.Sqrt(nMat[0, 0]);
			_sigmaNorth = _sigma0 * Math.Sqrt(nMat[1, 1]);
			_sigmaElev = _sigma0 * Math.Sqrt(nMat[2, 2]);

			if (_adjustRadius)
				_sigmaRadius = _sigma0 * Math.Sqrt(nMat[3, 3]);

			return true;
		}

		/// <summary>
		/// Exact-boundary points are neither counted by CountPointsWithinLimit nor dropped here.
		/// </summary>
		private void DeactivatePointsRansac()
		{
			var pointCount = _pEast.Length;

			for (var i = 0; i < pointCount; i++)
			{
				var de = _pEast[i] - _centerEast;
				var dn = _pNorth[i] - _centerNorth;
				var dh = _pElev[i] - _centerElev;

				var bRad = Math.Sqrt(de * de + dn * dn + dh * dh);
				if (Math.Abs(_radius - bRad) > _sigmaRadiusApriori)
					_active[i] = false;
			}
		}
	}
}
