/*
 * One horizontal element of a .TRA file: code (G straight, B arc, K clothoid, S S-form, L Bloss),
 * start point Y/X, start direction PHI in radians, start and end radius, chainage, length and the
 * S-form parameters U1/U2. PruefeTRA fills the end point XE/YE and the end direction PHI_E.
 * Values a code does not carry stay zero.
 */
namespace Alignment
{
	public class TRSElem
	{
		public char Kennung;
		public double Y, X, PHI, R1, R2, L, Stat, U1, U2;
		public double YE, XE, PHI_E;

		public TRSElem(char kennung, double y, double x, double phi, double r1, double stat)
		{
			Kennung = kennung;
			Y = y;
			X = x;
			PHI = phi;
			R1 = r1;
			Stat = stat;
		}

		public TRSElem(char kennung, double y, double x, double phi, double r1, double stat, double l)
			: this(kennung, y, x, phi, r1, stat)
		{
			L = l;
		}

		public TRSElem(char kennung, double y, double x, double phi, double r1, double stat, double l, double r2)
			: this(kennung, y, x, phi, r1, stat, l)
		{
			R2 = r2;
		}

		public TRSElem(char kennung, double y, double x, double phi, double r1, double stat, double l, double r2, double u1, double u2)
			: this(kennung, y, x, phi, r1, stat, l, r2)
		{
			U1 = u1;
			U2 = u2;
		}
	}
}
