/*
 * Computes points on a route alignment from element lists read out of text files. Bearings run
 * from the +x axis toward the +y axis, and RHO converts radians to gon (400 per full turn).
 * ReadTra, ReadLgs and ReadInt parse the horizontal elements, the vertical profile and the
 * template assignments. PruefeTRA must run on the horizontal elements before TraTransform, because
 * it stores each element's end point and end direction in YE, XE and PHI_E, which TraTransform
 * reads. TraBerechnung and LgsBerechnung turn a chainage into a design point, direction, radius
 * and height, while TraTransform and LgsTransform map a surveyed point back to chainage, offset
 * and height difference.
 */
namespace Alignment
{
	using System;
	using System.Windows.Forms;
	using System.IO;
	using System.Collections;

	/// <summary>
	/// The class has no fields apart from the constant RHO; Tra2Int and RPTBerechnung are its only
	/// instance methods, all others are static.
	/// </summary>
	public class MathFunc
	{
		/// <summary>
		/// Multiplying radians by RHO gives gon, dividing gon by it gives radians; 100 gon is a
		/// right angle, 400 gon a full turn.
		/// </summary>
		private const double RHO = 200/Math.PI;

		/*Hauptroutinen**********************************************************************************/

		/* K-Parameter aus Radien/Laengeninformation und 
		 * Elementkennung berechnen
		*/
		public static void KParamToRadius2(double dR, double dA, double dL, ref char pszCode, ref double dR1, ref double dR2)
		{
			// Derives start and end radius from start radius dR, parameter dA and length dL via A²
			// = R·L: A²/|R| is the distance from the zero-curvature point, and the sign of dA says
			// whether the element moves away from it. Example: dR = 200, dA = 100, dL = 50 gives
			// A²/R = 50, so R2 = 10000/(50 + 50) = 100. A zero dL writes no outputs at all.
			double R1 = dR;
			if (!dL.Equals(0))	
			{
				// Start radii below 1e-3 in magnitude become zero and count as a straight start.
				if (!R1.Equals(0) && Math.Abs(R1) < 1e-3)
					R1 = R1/Math.Abs(R1) * 0;

				if (dA.Equals(0))
					dR2 = 0;
				else
					if (R1.Equals(0) || Math.Abs(dR) < 1e-3)
					{
					// With a straight start R2 = A²/L carrying the sign of dR; Sgn returns 1 for
					// zero, so dR = 0, dA = 100, dL = 50 gives R2 = 200.
					if (Math.Abs(Sgn(dA)*dL) < 1e-3)
						dR2 = 0;
					else
						dR2 = Math.Pow(dA,2)*Sgn(dR)/(0+Sgn(dA)*dL);
				}
				else if (Math.Abs(Math.Pow(dA,2)/dR)+Sgn(dA)*dL < 1e-3)
					dR2 = 0;
				else		
				{
					// The end lies A²/|R| + sgn(A)·L from the zero-curvature point; the branch
					// before sets R2 to zero when that distance falls under 1e-3.
					dR2 = Math.Pow(dA,2)*Sgn(dR)/(Math.Abs(Math.Pow(dA,2)/dR)+Sgn(dA)*dL);
					// End radii above 100000 are treated as zero curvature.
					if(Math.Abs(dR2) > 100000)
						dR2 = 0;
					
				}
				if (Math.Abs(dR2) < 1e-3)	
					dR2 = 0;
				// The code is 'G' when both radii are zero, 'K' when they differ and dA is
				// nonzero, otherwise 'B'.
				if (R1.Equals(0) && dR2.Equals(0))	
					pszCode = 'G';
				else 
					if (!R1.Equals(dR2) && !dA.Equals(0))			
					pszCode = 'K';
				else
					pszCode = 'B';
				dR1 = R1;
			}
		}

		public static double Sgn(double dValue)
		{
			if (dValue.Equals(0))
				return 1;
			return dValue / fabs(dValue);
		}

		public static double fabs(double dValue)
		{
			return Math.Abs(dValue);
		}
	
		/* Radien/Laengeninformation und Elementkennung aus K-Parameter berechnen
		*/
		public static void Radius2ToKParam(double R1, double R2, double L, char pszCode, ref double R, ref double A)
		{
			// Inverse of KParamToRadius2: for R1 = 200, R2 = 100, L = 50 the general branch gives
			// sqrt(|200·100·50/(100 − 200)|) = 100, kept positive because |R2| < |R1|.
			if ((pszCode != 'G') && (pszCode != 'B') && (pszCode != 'K'))	
				throw new System.ArithmeticException("Element is not of type 'G', 'B' or 'K'!\r\nUnable to calculate.");
			else
			switch (pszCode)
			{
				case 'G':
					R = 0;
					A = 0;
					break;
				case 'B':
					R = R1;
					A = 0;
					break;
				case 'K':
					R = R1;
					if (R1.Equals(R2))
						A = 0;
					else if (R1.Equals(0))
					{
						// A zero start radius is replaced with ±0.0001 following the sign of R2;
						// KParamToRadius2 turns any start radius under 1e-3 back into zero.
						if (R2 > 0)
							R = 0.0001;
						else
							R = -0.0001;
						A = Math.Sqrt(Math.Abs(R2*L));
					}
					else if (R2.Equals(0))
					{
						A = Math.Sqrt(Math.Abs(R1*L));
					}
					else
						A = Math.Sqrt(Math.Abs((R1*R2*L)/(R2-R1)));
					// A is made negative whenever curvature drops along the element: the end
					// radius exceeds a nonzero start radius in magnitude, or the element ends
					// straight.
					if (!R1.Equals(0) && Math.Abs(R2) > Math.Abs(R1) || R2.Equals(0) && !R1.Equals(0))
						A = -Math.Abs(A);
					break;
			}
		}
		
		/// <summary>
		/// Returns the bearing of vector (y, x) in radians in [0, 2π), counted from +x toward +y; y
		/// = 0 gives 0 for x ≥ 0 and π otherwise. Example: y = 1, x = 1 gives π/2 − π/4 = π/4.
		/// </summary>
		public static double Angle1(double y, double x)
		{
			double phi;
			if (y.Equals(0) && x >= 0) return 0;
			if (y.Equals(0) && x < 0) return Math.PI;
			phi = Math.Atan(Math.Abs(x/y));
			if (y > 0 && x > 0) phi = Math.PI/2 - phi;
			else if (y < 0 && x > 0) phi = Math.PI*1.5 + phi;
			else if (y < 0 && x <= 0) phi = Math.PI*1.5 - phi;
			else phi = Math.PI/2 + phi;
			return phi;
		}

		/// <summary>
		/// Bearing from point A to point B.
		/// </summary>
		public static double Angle2(double ya, double xa, double yb, double xb)
		{
			return Angle1(yb - ya, xb - xa);
		}

		/// <summary>
		/// Angle at B turned from the direction toward A to the direction toward C, in the sense of
		/// increasing bearing, reduced to [0, 2π).
		/// </summary>
		public static double Angle3(double ya, double xa, double yb, double xb, double yc, double xc)
		{
			double phia = Angle1(ya - yb, xa - xb);
			double phib = Angle1(yc - yb, xc - xb) - phia;
			while (phib < 0) phib += 2*Math.PI;
			while (phib >= 2*Math.PI) phib -= 2*Math.PI;
			return phib;
		}

		/// <summary>
		/// Arc length for radius r whose chord joins A and B, from the central angle 2·asin(s/2r);
		/// r = 0 yields 0.
		/// </summary>
		public static double ArcLen(double ya, double xa, double yb, double xb, double r)
		{
			double s;
			if (r.Equals(0)) return 0;
			s = Math.Sqrt(Math.Abs((yb-ya)*(yb-ya) + (xb-xa)*(xb-xa)));
			return Math.Abs(2 * Math.Asin(s/(2*r))*r);
		}

		/// <summary>
		/// Tangent bearing at A of the arc from A to B: chord bearing less half the central angle,
		/// so the sign of r picks the side the arc bends to.
		/// </summary>
		public static double ArcPhi(double ya, double xa, double yb, double xb, double r)
		{
			double s, phi;
			if (r.Equals(0)) return 0;
			s = Math.Sqrt(Math.Abs((yb-ya)*(yb-ya) + (xb-xa)*(xb-xa)));
			phi = Angle2(ya, xa, yb, xb) - 2 * Math.Asin(s/(2*r))/2;
			while (phi < 0) phi += 2*Math.PI;
			while (phi >= 2*Math.PI) phi -= 2*Math.PI;
			return phi;
		}

		/// <summary>
		/// Bearing of the straight from A to B, reduced to [0, 2π).
		/// </summary>
		public static double StraightPhi(double ya, double xa, double yb, double xb)
		{
			double phi = Angle2(ya, xa, yb, xb);
			while (phi < 0) phi += 2*Math.PI;
			while (phi >= 2*Math.PI) phi -= 2*Math.PI;
			return phi;
		}

		/// <summary>
		/// Polar conversion: s receives the distance from the origin and the result is Atan2(y, x)
		/// as a bearing in gon in [0, 400); points within 1e-8 of the origin give 0.
		/// </summary>
		public static double fnpol(double y, double x, ref double s)
		{
			double p;
			s = Math.Sqrt(y*y + x*x);
			if ((Math.Abs(x) < 0.00000001 && Math.Abs(y) < 0.00000001))
				p = 0.0;
			else
				p = Math.Atan2(y, x);
			if (p < 0) p += 2*Math.PI;
			if (p > 2*Math.PI) p -= 2*Math.PI;
			return p*RHO;
		}

		/***********************************************************************************************/

		/*Berechnung der Trassenelemente**************************************************************************/

		public static void Klotoide(double r1, double r2, double laenge, double bo, ref double y, ref double x, ref double tau)
		{
			// Local point at arc length bo, x along the start tangent and y toward its +100 gon
			// side, on an element whose curvature runs linearly from 1/r1 to 1/r2 over laenge;
			// radii under 1e-8 count as zero curvature.
			double k, k1, k2;
			if (Math.Abs(r1)<0.00000001)
				k1 = 0.0;
			else
				k1 = 1 / r1;
			if (Math.Abs(r2)<0.00000001)
				k2 = 0.0;
			else
				k2 = 1 / r2;
			// k is the curvature at bo; tau, bo times the mean of k1 and k, is the heading change
			// converted to gon.
			k = k1 + bo/laenge*(k2 - k1);
			tau = bo*(k1 + k)*100/Math.PI;
			
			// The coordinates are series of the integrals of cos and sin of the heading θ(s) =
			// k1·s + (k − k1)·s²/(2·bo): term i is the integral of θ^i/i!, expanded binomially; a
			// and c start at 1 so at least one odd and one even term are added.
			double a = 1, c = 1, d = 1, g = 1, m, v;
			int i = 0;
			y = 0;
			x = bo;
			do
			{
				i += 1;
				d *= i;
				if (!k1.Equals(0))
				{
					// For nonzero k1, v sums C(i, j)·k1^(i−j)·((k − k1)/2)^j·bo^(i+1)/(i+j+1) over
					// j, with m building the binomial coefficient step by step.
					v = Math.Pow(bo, i+1)*Math.Pow(k1, i)/(i+1);
					m = 1;
					for (int j = 1; j <= i; j++)
					{
						m = m*(i-j+1)/j;
						v = v + m*Math.Pow(bo, i+1)*Math.Pow(k1, i-j) * Math.Pow((k-k1), j)/(i+j+1)/Math.Pow(2, j);
					}
				}
				else
					v = Math.Pow(bo, i+1)*Math.Pow(k, i)/(2*i+1)/Math.Pow(2, i);
				// d holds i!.
				v = v/d;
				// Even terms go to x, odd terms to y, and g flips after each odd term, giving x =
				// bo − ∫θ²/2 + … and y = ∫θ − ∫θ³/6 + …; the loop ends once the latest even and
				// odd terms are both under 0.0001.
				if (i - Math.Floor((double)i/2)*2 + 1 < 2)      // IsEven(i)
				{
					x = x + g*v;
					c = Math.Abs(v);
				}
				else
				{
					y = y + g*v;
					a = Math.Abs(v);
					g = - g;
				}
			}
			while (c >= 0.0001 || a >= 0.0001);
		}

		/// <summary>
		/// Finds the length of a clothoid with start radius r1 and parameter a whose chord equals
		/// the distance d1 between the given points: the trial length starts at d1 and grows by d1
		/// minus the chord reached until the correction falls under 1e-8. Returns the pass count.
		/// </summary>
		public static long KlotoideA(double ya, double xa, double ye, double xe, double r1, double a, ref double phi_calc, ref double l_calc)
		{
			double deltaY = ye - ya;
			double deltaX = xe - xa;
			double yp = 0;
			double xp = 0;
			double ypnew = 0;
			double xpnew = 0;
			double tour = 0;
			double dd = 0;
			double de = 0;
			double delta = 0;
			double d1 = 0;
			double d2 = 0;
			double dist = 0;
			char kennung = ' ';
			long i = 0;
			d2 = d1 = Math.Sqrt(deltaY*deltaY + deltaX*deltaX);
			// Coincident points would make the distance, and so the first trial length, zero.
			if (d2.Equals(0))
				throw new System.ArithmeticException("Beginning and end of the clothoid are identical.");
			do
			{
				KParamToRadius2(r1, a, d2, ref kennung, ref dd, ref de);
				Klotoide(dd, de, d2, d2, ref yp, ref xp, ref tour);
				ypnew = ya + yp;
				xpnew = xa + xp;
				// Because yp and xp are added to the start unchanged, the trial chord is simply
				// the length of the local end vector.
				dist = Math.Sqrt(Math.Abs((ypnew-ya)*(ypnew-ya) + (xpnew-xa)*(xpnew-xa)));
				delta = d1 - dist;
				// A short chord lengthens the trial; a chord that overshoots makes delta negative
				// and ends the loop.
				d2 = d2 + delta;
				i++;
			}
			while (delta >= 0.00000001);
			// The final point is recomputed with the last radii and the corrected length.
			Klotoide(dd, de, d2, d2, ref yp, ref xp, ref tour);
			ypnew = ya + yp;
			xpnew = xa + xp;
			// phi_calc is the angle at the start from the direction toward the given end to the
			// direction toward the computed end, whose local offsets were added with the start
			// tangent along bearing zero.
			phi_calc = Angle3(ye, xe, ya, xa, ypnew, xpnew);
			while (phi_calc < 0) phi_calc += 2*Math.PI;
			while (phi_calc >= 2*Math.PI) phi_calc = phi_calc - 2*Math.PI;
			l_calc = d2;
			// The check uses the chord of the last loop pass; on overshoot the exception comes
			// after the outputs are written.
			if (dist > d1)
				throw new System.ArithmeticException("Unable to calculate clothoid with the given data.");
			return i;
		}

		/// <summary>
		/// Same iteration as KlotoideA, but r1 and r2 stay fixed while only the length changes, so
		/// each trial is a different clothoid between the same two curvatures.
		/// </summary>
		public static long KlotoideR2(double ya, double xa, double ye, double xe, double r1, double r2, ref double phi_calc, ref double l_calc)
		{
			double deltaY = ye - ya;
			double deltaX = xe - xa;
			double yp = 0;
			double xp = 0;
			double ypnew = 0;
			double xpnew = 0;
			double dd = 0;
			double delta = 0;
			double tour = 0;
			double dl = 0;
			double d1 = 0;
			long i = 0;
			d1 = delta = Math.Sqrt(deltaY*deltaY + deltaX*deltaX);
			if (delta.Equals(0))
				throw new System.ArithmeticException("Beginning and end of the clothoid are identical.");
			do
			{
				Klotoide(r1, r2, delta, delta, ref yp, ref xp, ref tour);
				ypnew = ya + yp;
				xpnew = xa + xp;
				dd = Math.Sqrt(Math.Abs((ypnew-ya)*(ypnew-ya) + (xpnew-xa)*(xpnew-xa)));
				dl = d1 - dd;
				delta = delta + dl;
				i++;
			}
			while (dl >= 0.00000001);
			// The angle uses the point from the last loop pass, not one recomputed with the
			// corrected length.
			phi_calc = Angle3(ye, xe, ya, xa, ypnew, xpnew);
			while (phi_calc < 0) phi_calc = phi_calc + 2*Math.PI;
			while (phi_calc >= 2*Math.PI) phi_calc = phi_calc - 2*Math.PI;
			l_calc = delta;
			if (dd > d1)
				throw new System.ArithmeticException("Unable to calculate clothoid with the given data.");
			return i;
		}

		/// <summary>
		/// Straight: the point lies bo along the tangent with no offset or turn.
		/// </summary>
		public static void Gerade(double bo, ref double y, ref double x, ref double tau)
		{
			y = tau = 0;
			x = bo;
		}

		/// <summary>
		/// Circular arc: the turn is bo/r1 radians, x = r1·sin τ, y = r1·(1 − cos τ). Example: r1 =
		/// 100, bo = 50π gives x = 100, y = 100 and 100 gon. Radii under 1e-8 behave as a straight.
		/// </summary>
		public static void Kreis(double r1, double bo, ref double y, ref double x, ref double tau)
		{
			double k = 0;
			if (Math.Abs(r1)<0.00000001)
			{
				tau = y = 0;
				x = bo;
				return;
			}
			k = 1 / r1;
			tau = bo*k;
			x = Math.Sin(tau)/k;
			y = 1/k - Math.Cos(tau)/k;
			tau = tau*RHO;
		}

		/// <summary>
		/// Series for a curve with curvature k + h·s² over length g, so heading k·s + h·s³/3; built
		/// like Klotoide, with i! in ckprod and the binomial coefficient in d.
		/// </summary>
		private static void SForm1(double k, double g, double h, ref double y, ref double x, ref double tau)
		{
			double i, c, v, d = 0, ckprod;
			c = ckprod = 1;
			y = i = 0;
			x = g;
			do
			{
				i += 1;
				ckprod = ckprod*i;
				d = 1;
				if (!k.Equals(0))
				{
					v = Math.Pow(g, i+1)/(i+1)*Math.Pow(k, i);
					for (double n = 1; n <= i; n ++)
					{
						d = d*(i-n+1)/n;
						v = v+d*Math.Pow(g, i+2*n+1)*Math.Pow(h, n)/(i+2*n+1)*Math.Pow(k, i-n)/Math.Pow(3, n);
					}
				}
				else
				{
					v = Math.Pow(g, 3*i+1)*Math.Pow(h, i)/(3*i+1)/Math.Pow(3, i);
				}
				v = v / ckprod;
				// Even terms go to x, odd to y, with c flipping after each odd term; iteration
				// stops when the latest term of either kind is under 0.0001.
				if (i - Math.Floor((double)i/2) * 2 + 1 < 2)     // IsEven(i)
					x = x + c*v;
				else
				{
					y = y + c*v;
					c = -c;
				}
			}
			while(Math.Abs(v) >= 0.0001);
			tau = (g*k + h*Math.Pow(g, 3)/3)*RHO;
		}

		/// <summary>
		/// Curve in two parts whose curvature changes with the square of the distance from the
		/// part's outer end; the first runs forward from the start over l1, the second is computed
		/// backward from the element end over l2.
		/// </summary>
		public static void SForm(double r1, double r2, double laenge, double bo, double u1, double u2, ref double y, ref double x, ref double tau)
		{
			double yvirtual = 0, xvirtual = 0, tauvirtual = 0, tauges = 0, yges = 0, xges = 0;
			double k1 = 0, k2 = 0, k = 0, h = 0, k3 = 0, k4 = 0;
			double l1 = 0, l2 = 0, g = 0;
			if (Math.Abs(r1)<0.00000001)
				k1 = 0.0;
			else
				k1 = 1 / r1;
			if (Math.Abs(r2)<0.00000001)
				k2 = 0.0;
			else
				k2 = 1 / r2;
			
			// Differing curvatures split at half length with k3 = 2(k2 − k1)/laenge², so both
			// parts meet at (k1 + k2)/2; with opposite signs (Sgn counts zero as positive) the
			// split follows u1 : u2, e.g. laenge 100, u1 = 1, u2 = 3 gives l1 = 25, and both parts
			// reach zero curvature there.
			if(!k1.Equals(k2))
			{
				l1 = l2 = laenge/2;
				k3 = 2/laenge/laenge*(k2-k1);
				k4 = -k3;
				if((Sgn(k1) + Sgn(k2)).Equals(0))
				{
					l1 = laenge*u1/(u1+u2);
					l2 = laenge-l1;
					k3 = (-k1)/l1/l1;
					k4 = (-k2)/l2/l2;
				}
			}
			else
			{
				// Equal curvatures split at half the length, and each part falls to zero curvature
				// at the middle.
				l1 = laenge*k1/(k1+k2);
				l2 = laenge-l1;
				k3 = (-k1)/l1/l1;
				k4 = (-k2)/l2/l2;
			}
			h = k3;
			k = k1;
			g = bo;
			// Up to l1 the first part alone gives the point.
			if(bo > l1)
				g = l1;
			SForm1(k, g, h, ref y, ref x, ref tau);
			if (bo > l1)
			{
				// Past the split, the element end is built first: the second part's full local
				// vector is mirrored (y negated) and rotated by the total turn tauges.
				yvirtual = y;
				xvirtual = x;
				tauvirtual = tau;
				h = k4;
				k = k2;
				g = l2;
				SForm1(k, g, h, ref y, ref x, ref tau);
				tauges = tauvirtual+tau;
				yges = yvirtual + x*Math.Sin(tauges/RHO) - y*Math.Cos(tauges/RHO);
				xges = xvirtual + x*Math.Cos(tauges/RHO) + y*Math.Sin(tauges/RHO);
				// The point is then reached by walking laenge − bo back from the end along the
				// reversed end tangent (tauges + 200 gon), the offset mirrored again; its
				// direction is the total turn less that back walk's turn.
				g = laenge-bo;
				SForm1(k, g, h, ref y, ref x, ref tau);
				tau = tauges - tau;
				tauges = tauges + 200;
				yvirtual = -y;
				xvirtual = x;
				y = yges + xvirtual*Math.Sin(tauges/RHO) + yvirtual*Math.Cos(tauges/RHO);
				x = xges + xvirtual*Math.Cos(tauges/RHO) - yvirtual*Math.Sin(tauges/RHO);
			}  
		}

		/// <summary>
		/// Local point on a Bloss transition: heading k1·s + (k2 − k1)·(s³/laenge² −
		/// s⁴/(2·laenge³)), so curvature runs from 1/r1 to 1/r2 with zero rate of change at both
		/// ends.
		/// </summary>
		public static void Bloss(double r1, double r2, double laenge, double bo, ref double y,ref double x, ref double tau)
		{
			double k1 = 0, k2 = 0, fakultaet = 0, summe = 0;
			int limit1 = 0, limit2 = 0;
			int i, j, vor = 0;
			// k keeps the heading coefficients; l holds those of θ^(i−1) and m those of θ^i,
			// indexed by power of s, so m reaches power 4·i.
			double[] k = new double[5];		// 1-offset
			double[] l = new double[81];		// 1-offset
			double[] m = new double[80];		// 1-offset

			if (Math.Abs(r1)<0.00000001)
				k1 = 0.0;
			else
				k1 = 1 / r1;
			if (Math.Abs(r2)<0.00000001)
				k2 = 0.0;
			else
				k2 = 1 / r2;
			k[1] = l[1] = k1;
			k[2] = l[2] = 0;
			k[3] = l[3] = (k2 - k1) / laenge / laenge;
			k[4] = l[4] = -(k2 - k1) / 2 / Math.Pow(laenge, 3);

			// tau is the heading polynomial at bo, in gon.
			tau = (k[1]*bo + k[2]*Math.Pow(bo, 2) + k[3]*Math.Pow(bo, 3) + k[4]*Math.Pow(bo, 4))*RHO;
			y = 0;
			x = bo;
			vor = -1;
			fakultaet = 1;

			i = 1;
			// First term of y, the integral of θ itself.
			for (int n = 1; n < 5; n++)
				y = y + l[n]*Math.Pow(bo, n+1)/(n+1);

			do {
				i = i+1;
				fakultaet = fakultaet*i;
				summe = 0;
				vor = -vor;
				// Each pass multiplies θ^(i−1) by θ to get θ^i; limit1 and limit2 keep j − ix
				// within powers i−1 to 4·(i−1), and summe collects the integral of θ^i from 0 to
				// bo.
				for (j = i; j <= 4*i; j++)
				{
					m[j] = 0;
					limit1 = 1;
					limit2 = 4;
					if (j >= ((4*i)-2)) 
						limit1 = j-(4*i)+4;
					if (j <= (i+2))
						limit2 = j-i+1;
					
					for (int ix = limit1; ix <= limit2; ix++)
						m[j] = m[j] + l[j-ix]*k[ix];
					summe = summe + m[j]*Math.Pow(bo, j+1)/(j+1);
				}
				// vor alternates, sending even i to x and odd i to y; integer division in the
				// exponents yields signs −, −, +, + … for i = 2, 3, 4, 5.
				if (vor <= 0)
					y = y + Math.Pow(-1, (i-1)/2)/fakultaet*summe;
				else
					x = x + Math.Pow(-1, i/2)/fakultaet*summe;

				// The series ends once the latest term is under 1e-6.
				if (Math.Abs(summe/fakultaet) < 0.000001)
					break;

				for (int n = i; n <= 4*i; n++)
					l[n] = m[n];
				 
			} while(true);
		}

		/*Einlesen und Vorverarbeitung der Trassendatei**********************************************************/
		
		public static TRSElem[] ReadTra(string path)
		{
			// Lines starting with '#' or shorter than three characters are skipped, and a line
			// starting with "Formatversion" is a header, not an element.
			ArrayList tmpTraElements = new ArrayList();
			char szCode = '0';
			double y, x, phi, stat, radius1, radius2, laenge, u1, u2;
			int zeilennr = 0;
			int size;
			TRSElem[] traelem;
			try
			{
				FileStream fileStreamIn = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				using StreamReader fileIn = new StreamReader(fileStreamIn);
				string zeile = "";
				while ( (zeile = fileIn.ReadLine()) != null)
				{
					if (!(zeile.StartsWith("#")) && zeile.Length >= 3)
					{
						if (zeile.StartsWith("Formatversion"))
						{
							StringTokenizer formatVersion = new StringTokenizer(zeile);
							formatVersion.nextToken();
							string version = formatVersion.nextToken();
							string einheit = formatVersion.nextToken().Trim();
						}
						else
							tmpTraElements.Add(zeile);
					}
				}
				
				fileIn.Close();
				
	
			}
			catch(System.IO.IOException)
			{
				// Read failures are rethrown as IOException naming the path; an ArgumentException,
				// as from an empty path, also becomes an IOException.
				throw new System.IO.IOException("Datei " + path + " konnte nicht geöffnet werden.");
			}
			catch (System.ArgumentException)
			{
				throw new System.IO.IOException("Ein leerer Pfad ist nicht zulässig");
			}
			size = tmpTraElements.Count;
			traelem = new TRSElem[size];
			try
			{
				for (int i = 0; i < size; i ++)
				{
					// zeilennr counts data lines only, so the reported number is the element's
					// position, not the physical line.
					zeilennr ++;
					StringTokenizer element = new StringTokenizer(tmpTraElements[i].ToString());
					// Each line begins with code, start radius, y, x, start direction in gon
					// (converted to radians here) and chainage; 'B' adds length, 'K' and 'L' add
					// length and end radius, 'S' adds length, end radius, u1 and u2.
					szCode = element.nextToken()[0];
					radius1 = Format.ToDouble(element.nextToken());
					y = Format.ToDouble(element.nextToken());
					x = Format.ToDouble(element.nextToken());
					phi = Format.ToDouble(element.nextToken())/RHO;
					stat = Format.ToDouble(element.nextToken());

					// Only these five codes construct an element.
					switch (szCode)
					{
						case 'G':
							traelem[i] = new TRSElem(szCode, y, x, phi, radius1, stat);
							break;
						case 'B':
							laenge = Format.ToDouble(element.nextToken());
							traelem[i] = new TRSElem(szCode, y, x, phi, radius1, stat, laenge);
							break;
						case 'K':
							laenge = Format.ToDouble(element.nextToken());
							radius2 = Format.ToDouble(element.nextToken());
							traelem[i] = new TRSElem(szCode, y, x, phi, radius1, stat, laenge, radius2);
							break;
						case 'S':
							laenge = Format.ToDouble(element.nextToken());
							radius2 = Format.ToDouble(element.nextToken());
							u1 = Format.ToDouble(element.nextToken());
							u2 = Format.ToDouble(element.nextToken());
							traelem[i] = new TRSElem(szCode, y, x, phi, radius1, stat, laenge, radius2, u1, u2);
							break;
						case 'L':         
							laenge = Format.ToDouble(element.nextToken());
							radius2 = Format.ToDouble(element.nextToken());
							traelem[i] = new TRSElem(szCode, y, x, phi, radius1, stat, laenge, radius2);
							break;
					}
				}
				return traelem;			
			}
			catch(System.Exception)
			{
				// Any parse failure, including missing tokens, becomes a FormatException.
				throw new System.FormatException("Formatfehler in Datenzeile " + zeilennr.ToString() + ".\r\nDatei kann nicht eingelesen werden.");
			}			
			
		}

		/* Einlesen und Vorverarbeitung der Hoehenplandatei(LGS) **********************************************/
		public static LGSElem[] ReadLgs(string path)
		{
			// Parsed like ReadTra; each data line carries four numbers, held here as rad, stat,
			// hoehe and lngt.
			ArrayList tmpLgsElements = new ArrayList();
			double stat, lngt, dH = 0, oldStat = 0, hoehe, rad, vng;
			int zeilennr = 0;
			int size;
			LGSElem[] lgselem;
			try
			{
				FileStream fileStreamIn = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				using StreamReader fileIn = new StreamReader(fileStreamIn);
				string zeile = "";
				while ( (zeile = fileIn.ReadLine()) != null)
				{
					if (!(zeile.StartsWith("#")) && zeile.Length >= 3)
					{
						if (zeile.StartsWith("Formatversion"))
						{
							StringTokenizer formatVersion = new StringTokenizer(zeile);
							formatVersion.nextToken();
							string version = formatVersion.nextToken();
							string einheit = formatVersion.nextToken().Trim();
						}
						else
							tmpLgsElements.Add(zeile);
					}
				}
				fileIn.Close();
			}
			catch(System.IO.IOException)
			{
				throw new System.IO.IOException("Datei " + path + " konnte nicht geöffnet werden.");
			}
			catch (System.ArgumentException)
			{
				throw new System.IO.IOException("Ein leerer Pfad ist nicht zulässig");
			}
						
			size = tmpLgsElements.Count;
			lgselem = new LGSElem[size];
			try
			{
				for (int i = 0; i < size; i ++)
				{
					zeilennr ++;
					StringTokenizer element = new StringTokenizer(tmpLgsElements[i].ToString());
					
					rad = Format.ToDouble(element.nextToken());
					stat = Format.ToDouble(element.nextToken());
					hoehe = Format.ToDouble(element.nextToken());
					lngt = Format.ToDouble(element.nextToken());
					// oldStat carries the previous line's hoehe; for the first line it equals that
					// line's own value.
					if (i == 0)
						oldStat = hoehe;
					// lngt turns negative when hoehe exceeds the previous value, positive
					// otherwise; then vng = |lngt·(previous − hoehe)|/2000 and dH = rad −
					// vng·previous/1000. Example: previous 100, hoehe 102, lngt 10 gives lngt =
					// −10, vng = 0.01, dH = rad − 0.001.
					if (hoehe > oldStat)
						lngt = -Math.Abs(lngt);
					else
						lngt = Math.Abs(lngt);
					vng = Math.Abs(lngt*(oldStat-hoehe)/2000);
					dH = rad - vng*oldStat/1000;
					lgselem[i] = new LGSElem(stat, oldStat, hoehe, lngt, rad, vng, dH);
					oldStat = hoehe;
				}
				return lgselem;
 
			}
			catch(System.Exception)
			{
				throw new System.FormatException("Formatfehler in Datenzeile " + zeilennr.ToString() + ".\r\nDatei kann nicht eingelesen werden.");
			}
		}

		/*Einlesen der Regelprofilzuordnungsdatei**********************************************************/
		public static INTElem[] ReadInt(string path)
		{
			// Each data line holds a template name, a one-character code and the chainage where
			// the assignment begins, separated by single spaces.
			ArrayList tmpIntElements = new ArrayList();
			char kennung = ' ';
			string name2;
			double stat;
			int zeilennr = 0;
			int size;
			INTElem[] intElem;

			try
			{
				FileStream fileStreamIn = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				using StreamReader fileIn = new StreamReader(fileStreamIn);
				string zeile = "";
				while ( (zeile = fileIn.ReadLine()) != null)
				{
					if (!(zeile.StartsWith("#")) && zeile.Length >= 3)
					{
						if (zeile.StartsWith("Formatversion"))
						{
							StringTokenizer formatVersion = new StringTokenizer(zeile, " ");
							formatVersion.nextToken();
							string version = formatVersion.nextToken();
							string einheit = formatVersion.nextToken().Trim();
						}
						else
							tmpIntElements.Add(zeile);
					}
				}
				fileIn.Close();
			}
			catch(System.IO.IOException)
			{
				throw new System.IO.IOException("Datei " + path + " konnte nicht geöffnet werden.");
			}
			catch (System.ArgumentException)
			{
				throw new System.IO.IOException("Ein leerer Pfad ist nicht zulässig");
			}
			size = tmpIntElements.Count;
			intElem = new INTElem[size];	
			try
			{
				for (int i = 0; i < size; i ++)
				{
					zeilennr ++;
					StringTokenizer element = new StringTokenizer(tmpIntElements[i].ToString(), " ");
					name2 = element.nextToken();
					kennung = element.nextToken()[0];
					stat = Format.ToDouble(element.nextToken());
					intElem[i] = new INTElem(kennung, name2, stat);
				}		
				return intElem;	
			}
			catch(System.Exception)
			{
				throw new System.FormatException("Formatfehler in Datenzeile " + zeilennr.ToString() + ".\r\nDatei kann nicht eingelesen werden.");
			}			
		}

		/*Vorberechnung Regelprofilstationen**********************************************************/

		public static void PruefeINT(INTElem[] intElem, string path)
		{
			// Resolves the template just past every assignment but the last; GetRPT throws on a
			// missing file, format error or wrong orientation, and the returned templates are
			// discarded.
			for(int i = 0; i < intElem.Length - 1; i++)
			{
				// The 0.001 step makes GetRPT, which takes the entry before the first one with
				// Stat ≥ dSt, land on entry i.
				GetRPT(intElem, intElem[i].Stat + 0.001, path);
			}
		}

		/*Einlesen der Regelprofildatei**********************************************************/
		public static RPTElem[] ReadRpt(string path)
		{	 
			
			// Each data line holds a point name, its cross offset and its height; RPTElem receives
			// height before offset.
			ArrayList tmpRptElements = new ArrayList();
			string name;
			double quer, hoehe;
			int zeilennr = 0;
			int size;
			RPTElem[] rptElem;
			try
			{
				FileStream fileStreamIn= new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				using StreamReader fileIn = new StreamReader(fileStreamIn);
				string zeile = "";
				while( (zeile = fileIn.ReadLine()) != null)
				{
					if (!(zeile.StartsWith("#")) && zeile.Length >= 3)
					{
						if (zeile.StartsWith("Formatversion"))
						{
							StringTokenizer formatVersion = new StringTokenizer(zeile, " ");
							formatVersion.nextToken();
							string version = formatVersion.nextToken();
							string einheit = formatVersion.nextToken().Trim();
						}
						else
							tmpRptElements.Add(zeile);
					}
				}
				fileIn.Close();
			}
			catch(System.IO.IOException)
			{
				throw new System.IO.IOException("Datei " + path + " konnte nicht geöffnet werden.");
			}
			catch (System.ArgumentException)
			{
				throw new System.IO.IOException("Ein leerer Pfad ist nicht zulässig");
			}

			size = tmpRptElements.Count;
			rptElem = new RPTElem[size];	
			try
			{
				for (int i = 0; i < size; i ++)
				{
					zeilennr ++;
					StringTokenizer element = new StringTokenizer(tmpRptElements[i].ToString(), " ");
					name = element.nextToken();
					quer = Format.ToDouble(element.nextToken());
					hoehe = Format.ToDouble(element.nextToken());
					rptElem[i] = new RPTElem(name, hoehe, quer);
				}	
				
				return rptElem;	
			}
			catch(System.Exception)
			{
				throw new System.FormatException("Formatfehler in Datenzeile " + zeilennr + ".\r\nProfildatei kann nicht eingelesen werden.");
			}			
		}

		/* Trassendaten auf Zulaessigkeit pruefen **************************************/

		public static void PruefeTRA(TRSElem[] T, double deltaRi, double deltaSt, double deltaLa)
		{
			// The first pass places every element to fill YE, XE and PHI_E; the second compares
			// each start with the previous end.
			int n = 0;
			double y = 0, x = 0, tau = 0;
			double yes = 0, xes = 0, phies = 0, l = 0;
			double knickwinkel = 0;

			for (n = 0; n < T.Length; n++)
			{
				switch (T[n].Kennung)
				{
					case 'G':
						Gerade(T[n].L, ref y, ref x, ref tau);
						break;
					case 'B':
						Kreis(T[n].R1, T[n].L, ref y, ref x, ref tau);
						break;
					case 'K':
						Klotoide(T[n].R1, T[n].R2, T[n].L, T[n].L, ref y, ref x, ref tau);
						break;
					case 'S':
						SForm(T[n].R1, T[n].R2, T[n].L, T[n].L, T[n].U1, T[n].U2, ref y, ref x, ref tau);
						break;
					case 'L':
						Bloss(T[n].R1, T[n].R2, T[n].L, T[n].L, ref y, ref x, ref tau);
						break;
					// 'N' is only allowed right after a 'G' and gives that straight its end
					// direction.
					case 'N':
						if (n > 0)
						{
							if (T[n-1].Kennung == 'G')
							{
								T[n-1].PHI_E = T[n].PHI_E;
							}
							else
								throw new System.ArithmeticException("Trasse fehlerhaft!\r\nGeradenknick vor Element " + (n+1).ToString());
						}
						else
							throw new System.ArithmeticException("Trasse fehlerhaft!\r\nGeradenknick am Anfang");
						break;

					// 'M' may not come first, and when at least two elements follow, both
					// neighbours must be 'G'.
					case 'M':
						if (n> 0)
						{
							if (T.Length > n+2)
							{
								if (T[n-1].Kennung != 'G')
									throw new System.ArithmeticException("Trasse fehlerhaft!\r\nKilometersprung vor Element " + (n+1).ToString());
								if (T[n+1].Kennung != 'G')
									throw new System.ArithmeticException("Trasse fehlerhaft!\r\nKilometersprung nach Element " + (n+1).ToString());
							}
						}
						else
						{
							throw new System.ArithmeticException("Trasse fehlerhaft!\r\nKilometersprung am Anfang");
						}
						break;
					// 'H', 'I' and 'J' pass without checks.
					case 'H':
						break;
					case 'I':
						break;
					case 'J':
						break;
				}
				// Local offsets are rotated by the start direction: x along PHI, y toward PHI +
				// 100 gon, and the turn in gon is added.
				T[n].YE = T[n].Y + y*Math.Cos(T[n].PHI) + x*Math.Sin(T[n].PHI);
				T[n].XE = T[n].X + x*Math.Cos(T[n].PHI) - y*Math.Sin(T[n].PHI);
				T[n].PHI_E= T[n].PHI + tau/RHO;
			}

			// The previous Stat + L must match this Stat within deltaSt; messages number the
			// elements from 1.
			l = 0;
			yes = xes = phies = 0;
			for (n = 0; n < T.Length; n++)
			{
				if (n == 0)
				{
					l = T[n].Stat + T[n].L;
					yes = T[n].YE;
					xes = T[n].XE;
					phies = T[n].PHI_E;
				}
				else
				{
					// Abstandstest nachfolgender Elemente
					if ((Math.Abs(l - T[n].Stat)) > deltaSt)
						throw new System.ArithmeticException("Toleranzfehler\r\nStation " + n.ToString() + " und " + (n+1).ToString() +" nicht weit genug voneinander entfernt.");
					// Richtungsdifferenz nachfolgender Elemente
					l = T[n].Stat + T[n].L;
					// Direction difference in gon; a value within deltaRi of 400 also passes, so
					// 399.99 against 0.005 (difference 399.985) is accepted for deltaRi = 0.02.
					knickwinkel = Math.Abs(phies - T[n].PHI)*RHO;
					if (knickwinkel > deltaRi && Math.Abs(knickwinkel - 400) > deltaRi)
						throw new System.ArithmeticException("Toleranzfehler\r\nKnick zwischen Station " + n.ToString() + " und " + (n+1).ToString() +" zu groß."); 
					phies = T[n].PHI_E;
					// Koordinatenaenderung nachfolgender Elemente
					if ((Math.Abs(yes - T[n].Y) > deltaLa) || (Math.Abs(xes - T[n].X) > deltaLa))
						throw new System.ArithmeticException("Toleranzfehler\r\nKoordinatensprung zwischen Station " + n.ToString() + " und " + (n+1).ToString() +" zu groß."); 
					// Y and X of each start are compared separately with the previous end against
					// deltaLa.
					yes = T[n].YE;
					xes = T[n].XE;
				}
			}
		}

		/* Hoehenplandatei auf Toleranzen pruefen **************************************/

		public static void PruefeLGS(LGSElem[] L, double deltaHo, double deltaSt)
		{
			int i = 0;
			double oldStat = 0, oldS = 0, oldH = 0, oldT = 0;

			// Each element's Stat − T may not lie more than deltaSt before the previous one's, and
			// H must match the previous H extended by the previous s2 in per mille: H = 100, s2 =
			// 20 over 50 predicts 101.
			for (i = 0; i < L.Length; i++)
			{
				if (i == 0)
				{
					oldStat = L[i].Stat;
					oldS = L[i].s2;
					oldH = L[i].H;
					oldT = L[i].T;
				}
				else
				{
					// Stationsabstand nachfolgender Elemente
					if (L[i].Stat - L[i].T - oldStat + oldT  < -deltaSt)
						throw new System.ArithmeticException("Toleranzfehler\r\nStation " + i.ToString() + " und " + (i+1).ToString() +" nicht weit genug voneinander entfernt.");
					// Hoehenunterschied nachfolgender Elemente
					if (Math.Abs(L[i].H - (oldH + oldS*(L[i].Stat - oldStat)/1000)) > deltaHo)
						throw new System.ArithmeticException("Toleranzfehler\r\nHöhensprung zwischen Station " + i.ToString() + " und " + (i+1).ToString() +" zu groß."); 
					// Stationsabstand korrekt, dann naechster Schritt				
					oldStat = L[i].Stat;
					oldS = L[i].s2;
					oldH = L[i].H;
					oldT = L[i].T;
				}

			}
		}
		/***************Berechnung ***************************************************************/

		/* Trassenberechnung : Sollkoordinaten auf Achse **********************************************/
		
		public static void TraBerechnung(TRSElem[] E, double km, double dy, double deltaStat, ref double y0, ref double x0, ref double t0, ref double radius)
		{
			// A zero tolerance becomes 1e-10 so a chainage exactly at the first element's start or
			// the last one's end is still found by the strict comparisons.
			if (deltaStat.Equals(0))
				TraBerechnungIntern(E, km, dy, 0.0000000001, ref y0, ref x0, ref t0, ref radius);
			else
				TraBerechnungIntern(E, km, dy, deltaStat, ref y0, ref x0, ref t0, ref radius);
		}

		private static void TraBerechnungIntern(TRSElem[] e, double km, double dy, double deltaStat, ref double y0, ref double x0, ref double t0, ref double radius)
		{
			// Codes without a case leave the offsets at zero, placing the point at the element
			// start, and radius keeps the value passed in.
			int item = TraBerechnungFindIndex(e, km, deltaStat);

			double y = 0;
			double x = 0;
			double tau = 0;

			switch (e[item].Kennung)
			{
				case 'G':
					x = km - e[item].Stat;
					y = tau = 0;
					radius = 0;
					break;
				case 'B':
					Kreis(e[item].R1, km - e[item].Stat, ref y, ref x, ref tau);
					radius = e[item].R1;
					break;
				case 'K':
					Klotoide(e[item].R1, e[item].R2, e[item].L, km - e[item].Stat, ref y, ref x, ref tau);
					break;
				case 'S':
					SForm(e[item].R1, e[item].R2, e[item].L, km - e[item].Stat, e[item].U1, e[item].U2, ref y, ref x, ref tau);
					break;
				case 'L':
					Bloss(e[item].R1, e[item].R2, e[item].L, km - e[item].Stat, ref y, ref x, ref tau);
					break;
			}
			y0 = e[item].Y + y*Math.Cos(e[item].PHI) + x*Math.Sin(e[item].PHI);
			x0 = e[item].X + x*Math.Cos(e[item].PHI) - y*Math.Sin(e[item].PHI);
			// Direction is reduced to [0, 400) gon; % keeps the sign of its left operand, hence
			// the correction.
			t0 = (e[item].PHI*RHO + tau)%400;
			if (t0 < 0)
				t0 = t0 + 400;
			// Positive dy moves toward t0 + 100 gon, the side of positive local y.
			y0 = y0 + dy*Math.Sin((t0 + 100)/RHO);
			x0 = x0 + dy*Math.Cos((t0 + 100)/RHO);
			switch (e[item].Kennung)
			{
				case 'K':
				case 'L':
				case 'S':
					// TraBerechnungRadius interpolates curvature linearly for all three codes.
					radius = TraBerechnungRadius(e, km, item);
					break;
			}
		}

		/// <summary>
		/// Picks the first element whose end Stat + L exceeds km − deltaStat, so on a boundary the
		/// earlier element wins: elements 0–100 and 100–250 give element 0 for km = 100.
		/// </summary>
		private static int TraBerechnungFindIndex(TRSElem[] e, double km, double deltaStat)
		{
			int item;
			for(item = 0; item < e.Length; item ++)
			{
				if (km < e[item].Stat + e[item].L + deltaStat)
					break;
			}
			// Beyond the last element, or at or before the found start less the tolerance, the
			// point is off the alignment.
			if (item >= e.Length || km <= e[item].Stat - deltaStat)
				throw new System.ArithmeticException("Der Punkt liegt außerhalb der Trasse.");
			return item;
		}

		/// <summary>
		/// Curvature runs from 1/R1 to 1/R2 over L; R1 = 0, R2 = 200, L = 100 at 50 gives 0.0025,
		/// radius 400. Equal or zero curvature returns R1.
		/// </summary>
		private static double TraBerechnungRadius(TRSElem[] e, double km, int i)
		{
			double radius;
			double curve;
			double kurv1, kurv2 = 0;
			if (!e[i].R1.Equals(0))
				kurv1 = 1/e[i].R1;
			else
				kurv1 = 0;
			if(!e[i].R2.Equals(0))
				kurv2 = 1/e[i].R2;
			else
				kurv2 = 0;
			if (!kurv2.Equals(kurv1))
			{
				double vorwert = e[i].L/(kurv2-kurv1);
				if (!vorwert.Equals(0))
					curve = kurv1 + (km - e[i].Stat)/vorwert;
				else
					curve = kurv1;
			}
			else
				curve = 0;
			if (!curve.Equals(0))
				radius = 1/curve;
			else
				radius = e[i].R1;
	
			return radius;
		}


        /* Hoehenplanberechnung : Sollhoehe auf Achse **********************************************/

        public static void LgsBerechnung(LGSElem[] H, double station, ref double z, ref double gi)
		{
			// Takes the first element covering the station, either inside its vertical curve or on
			// the grade before it.
			int i = 0;
			bool status = true;
			double vartemp = 0;
			double oldStat = 0;
			double hoehe = 0;
			double steigung = 0;
			double r = 0;
			gi = 0;
			
			for (i = 0; i < H.Length; i++)
			{
				// Inside Stat ± T (1 mm slack), height is HA + v·s1/1000 − v²/(2r), v from the
				// curve start; HA = 99.5, s1 = 10, r = 5000, v = 70 gives 99.71. r = 0 leaves a
				// plain grade with gi zero.
				if (station >= H[i].Stat - H[i].T - .001 && station <= H[i].Stat + H[i].T + .001)
				{
					oldStat = H[i].Stat;
					double T = H[i].T;
					double hA = H[i].HA;
					steigung = H[i].s1;
					r = H[i].R;
					vartemp = station - oldStat + T;
					hoehe = hA + vartemp*steigung/1000;
					if(!r.Equals(0))
					{
						hoehe = hoehe - vartemp*vartemp/(2*r);
						gi = Math.Atan((vartemp)/r) - Math.Atan(steigung/1000);
					}
					status = false;
					break;

				}
				else
				{
					// Before the curve of any element but the first, and not before the first
					// station, height is H extended back along s1: H = 100, Stat = 500, s1 = 10 at
					// 400 gives 99.
					if ((station <= H[i].Stat - H[i].T && i != 0) && (station >= H[0].Stat))
					{
						oldStat = H[i].Stat;
						double S = H[i].H;
						steigung = H[i].s1;
						vartemp = station - oldStat;
						hoehe = S + vartemp*steigung/1000;
						gi = Math.Atan(steigung/1000);
						status = false;
						break;
					}
				}
			}
			// A station covered by no element raises an exception.
			if(status)
				throw new System.ArithmeticException("Berechnung der Punkthöhe nicht möglich.");
			z = hoehe;
		}

		/* Trassentransformation: KM-Station, Rechtswert-Hochwert auf Trasse u. Querabstand **********/

		public static void TraTransform(TRSElem[] E, double y, double x, double deltaStation,
			double maxQuer, ref double quer, ref double km, ref double riwi, ref double radius)
		{
			// Keeps the candidate with the smallest absolute offset; minquer's large start value
			// marks that none was accepted.
			double minquer = 9999999;
			double dl = 0;
			double dy = 0;
			char szC = ' ';

			for (int item = 0; item < E.Length; item++)
			{
				// dl is the distance along the start tangent and dy along the end tangent from the
				// end, so only elements between both end perpendiculars, within deltaStation, are
				// tried.
				dl = ((y-E[item].Y)*Math.Sin(E[item].PHI) + (x-E[item].X)*Math.Cos(E[item].PHI));
				if (dl >= -deltaStation)
				{
					dy = (y - E[item].YE)*Math.Sin(E[item].PHI_E) + (x - E[item].XE)*Math.Cos(E[item].PHI_E);
					if (dy <= deltaStation)
					{
						szC = E[item].Kennung;
						switch (szC)
						{
							case 'G':
								// Offsets are positive toward the +100 gon side of travel.
								quer = (y - E[item].Y)*Math.Cos(E[item].PHI) - (x-E[item].X)*Math.Sin(E[item].PHI);
								if (Math.Abs(quer) < Math.Abs(minquer))
								{
									radius = 0;
									minquer = quer;
									km = E[item].Stat + dl;
									riwi = E[item].PHI*RHO;
								}
								break;
							case 'B':
								double radrw= 0;
								double riwin= 0;
								double s = 0;
								double rtau = 0;
								double ya = 0;
								double xa = 0;
								// rtau is the bearing in gon from the centre to the start; the
								// centre lies R1 along PHI + π/2, the opposite side for negative
								// R1.
								rtau = (E[item].PHI - Math.PI/2*Sgn(E[item].R1))*RHO%400;
								if (rtau < 0)
									rtau = rtau + 400;
								ya = E[item].Y + Math.Sin(E[item].PHI + Math.PI/2)*E[item].R1;
								xa = E[item].X + Math.Cos(E[item].PHI + Math.PI/2)*E[item].R1;
								riwin = fnpol(y - ya, x-xa, ref s);
								// radrw is the angle swept from start to point seen from the
								// centre; if that angle less a full turn is within deltaStation as
								// arc length, the point counts as at the start and the angle is
								// reduced by 400 gon.
								radrw = riwin - rtau;
								dl = Math.Abs(E[item].R1*radrw/RHO);
								dy = Math.Abs(E[item].R1*(Sgn(E[item].R1)*radrw-400)/RHO);
								if (dy <= deltaStation)
								{
									radrw = Sgn(E[item].R1)*radrw-400;
									dl = dy;
								}
								// Otherwise the angle is shifted by 400 gon to match the sense of
								// travel, so R1·radrw/RHO is the signed distance along the arc.
								if (E[item].R1 > 0 && radrw < 0 && dl > deltaStation)
									radrw = radrw + 400;
								if (E[item].R1 < 0 && radrw > 0 && dl > deltaStation)
									radrw = radrw - 400;
								dl = E[item].R1*radrw/RHO;
								// A point inside a positive-radius arc (s < R1) gets a positive
								// offset, matching the straight case.
								quer = (Math.Abs(E[item].R1) - s)*Sgn(E[item].R1);
								if (Math.Abs(quer) < Math.Abs(minquer))
								{
									minquer = quer;
									radius = E[item].R1;
									km = E[item].Stat + dl;
									// Tangent direction at the foot: centre bearing plus 100 gon
									// times the sign of R1.
									riwi = (riwin + Sgn(E[item].R1)*100)%400;
								}
								break;
							case 'K':
							case 'S':
							case 'L':
								double delta= 0;
								double px=0;
								double py = 0;
								double pe = 0;
								double pn = 0;
								double delt1 = 0;
								double rtau2 = 0;
								int ct = 0;
								// delta is minus the point's distance along the tangent at trial
								// dl, so dl − delta moves the trial onto it; delt1 starts at the
								// element length.
								delt1 = Math.Abs(E[item].L);
								do
								{
									switch (E[item].Kennung)
									{
										case 'K':
											Klotoide(E[item].R1, E[item].R2, E[item].L, dl, ref py, ref px, ref rtau2);
											break;
										case 'S':
											SForm(E[item].R1, E[item].R2, E[item].L, dl, E[item].U1, E[item].U2, ref py, ref px, ref rtau2);
											break;
										case 'L':
											Bloss(E[item].R1, E[item].R2, E[item].L, dl, ref py, ref px, ref rtau2);
											break;
									}
									pe = E[item].Y + py*Math.Cos(E[item].PHI) + px*Math.Sin(E[item].PHI);
									pn = E[item].X + px*Math.Cos(E[item].PHI) - py*Math.Sin(E[item].PHI);
									rtau2 = E[item].PHI + rtau2/RHO;
									delta = (y - pe)*Math.Cos(rtau2 + Math.PI/2) - (x - pn)*Math.Sin(rtau2 + Math.PI/2);
			
									// A growing correction discards the element; 100 passes also
									// end the search.
									if (delt1 < Math.Abs(delta))
										ct = 100;
									dl = dl - delta;
									delt1 = Math.Abs(delta);
									ct = ct + 1;
								}
								while(!(Math.Abs(delta) <= 0.00005 || ct >= 100));
								if (ct < 100)
								{
									// Radius uses the same linear curvature interpolation as
									// TraBerechnungRadius.
									quer = (y - pe)*Math.Cos(rtau2) - (x - pn)*Math.Sin(rtau2);
									if (Math.Abs(quer) < Math.Abs(minquer))
									{
										minquer = quer;
										double k1 = 0, k2 = 0, dk = 0, k = 0;
										if (!E[item].R1.Equals(0))
											k1 = 1/E[item].R1;
										else
											k1 = 0;
										if (!E[item].R2.Equals(0))
											k2 = 1/E[item].R2;
										else
											k2 = 0;
										if (!k2.Equals(k1))
										{
											dk = E[item].L / (k2-k1);
											if (!dk.Equals(0))
												k = k1 + dl/dk;
											else
												k = k1;
										}
										else
											k = 0;
										if (!k.Equals(0))
											radius = 1/k;
										else
											radius = E[item].R1;
										km = E[item].Stat + dl;
										riwi = rtau2*RHO%400;
										if (riwi < 0)
											riwi = riwi + 400;
									}
								}
								break;
						}
					}
				}
			}
			// No accepted candidate means no foot point on any element.
			if (minquer > 999999)
				throw new System.ArithmeticException("Transformation auf Trasse nicht möglich.\r\nAlgorithmus divergiert.");
			quer = minquer;
		}

		/* Hoehenplantransformation: KM-Station u. Hoehe  auf u. abs Hoehe **********/

		public static void LgsTransform(LGSElem[] H, double z, double station, ref double dh)
		{
			// Height difference of z against the design profile at the station.
			double punkthohe = 0;
			double ga = 0;
			LgsBerechnung(H, station, ref punkthohe, ref ga);
			dh = z - punkthohe;
		}

		
		/// <summary>
		/// dH minus the interpolated template height at chainage dSt and offset dQ.
		/// </summary>
		public double Tra2Int(INTElem[] intElem, double dSt, double dQ, double dH, string path)
		{
			double rpHoehe = RPTBerechnung(intElem, dSt, dQ, path);
			return dH - rpHoehe;
		}
		
		
		/// <summary>
		/// Interpolates linearly between the two template points bracketing dQ, expecting offsets
		/// to decrease along the file: offsets 5 and 3 with heights −0.1 and 0 give −0.05 at dQ =
		/// 4.
		/// </summary>
		public double RPTBerechnung(INTElem[] intElem, double dSt, double dQ, string path)
		{
			double dRes = double.NaN;
			RPTElem[] RPTElemTmp = GetRPT(intElem, dSt, path);

			for (int iCnt = 0; iCnt < RPTElemTmp.Length-1; iCnt++)
			{
				if (dQ <= RPTElemTmp[iCnt].Quer && dQ >= RPTElemTmp[iCnt+1].Quer)
				{
					double dQ1 = RPTElemTmp[iCnt].Quer;
					double dQ2 = RPTElemTmp[iCnt+1].Quer;
					double dH1 = RPTElemTmp[iCnt].Hoehe;
					double dH2 = RPTElemTmp[iCnt+1].Hoehe;
					double c = (dQ - dQ1)/(dQ2 - dQ1);
					dRes = dH1 + c*(dH2 - dH1);
					break;
				}
			}

			// An offset outside every segment leaves NaN and raises an exception.
			if (double.IsNaN(dRes))
				throw new System.ArithmeticException("Regelprofilhöhe bei Station " + dSt.ToString() + " konnte nicht berechnet werden.");

			return dRes;
		}

		/// <summary>
		/// Uses the entry before the first one with Stat ≥ dSt, so an assignment covers stations
		/// after its Stat up to and including the next; none is found at or before the first Stat.
		/// </summary>
		private static RPTElem[] GetRPT(INTElem[] intElem, double dSt, string path)
		{
			RPTElem[] RPTElemTmp = null;
			for (int iCnt = 0; iCnt < intElem.Length; iCnt++)
			{
				if (dSt <= intElem[iCnt].Stat)
				{
					if (iCnt == 0)
						break;
					iCnt--;
					// Template files are read from path\Name.rpt on every call.
					string fileName = path + "\\" + intElem[iCnt].Name + ".rpt";
					RPTElemTmp = ReadRpt(fileName);
					int nMax = RPTElemTmp.Length;
					// Codes 'l' and 'L' blend this template into the next; other codes use it
					// unchanged.
					if (intElem[iCnt].Kennung != 'l' && intElem[iCnt].Kennung != 'L')
						break;
					string fileName2 = path + "\\" + intElem[iCnt+1].Name + ".rpt";
					RPTElem[] RPTElemTmp2 = ReadRpt(fileName2);
					int nMax2 = RPTElemTmp2.Length;
					// Both templates must list their first offset no smaller than their last.
					if (RPTElemTmp2[0].Quer < RPTElemTmp2[nMax2-1].Quer)
						throw new System.ArithmeticException("Regelprofil " + intElem[iCnt+1].Name + " ist nicht gegen den Uhrzeigersinn definiert. Bitte prüfen.");
					if (RPTElemTmp[0].Quer < RPTElemTmp[nMax-1].Quer)
						throw new System.ArithmeticException("Regelprofil " + intElem[iCnt].Name + " ist nicht gegen den Uhrzeigersinn definiert. Bitte prüfen.");
			
					// l is the fraction between the two assignments, e.g. 0.5 at 150 between 100
					// and 200; points pair by position, so the second template needs at least as
					// many points.
					double l = (dSt - intElem[iCnt].Stat)/(intElem[iCnt+1].Stat - intElem[iCnt].Stat);
					for (int i = 0; i < nMax; i++)
					{
						RPTElemTmp[i].Hoehe = RPTElemTmp[i].Hoehe + l*(RPTElemTmp2[i].Hoehe - RPTElemTmp[i].Hoehe);
						RPTElemTmp[i].Quer = RPTElemTmp[i].Quer + l*(RPTElemTmp2[i].Quer - RPTElemTmp[i].Quer);
					}
					break;
				}
			}

			// No template found raises ArgumentException.
			if (RPTElemTmp == null)
				throw new System.ArgumentException("Bei Station " + dSt.ToString() + " konnte kein Regelprofil gefunden werden.");

			return RPTElemTmp;
		}

		/// <summary>
		/// Sums element lengths L, independent of the stored chainages.
		/// </summary>
		public static double TraLength(TRSElem[] T)
		{
			double dLen = 0;

			for (int i = 0; i < T.Length; i++)
			{
				dLen = dLen + T[i].L;
			}
			return dLen;
		}

	}
}
