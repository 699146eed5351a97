/*
 * Stores four wagon measures with a file name, whose base name without extension becomes Name. It
 * turns the measures into Wagon3DParameters or directly into a symmetric Wagon, using Gsl or Kl as
 * the length depending on the inner flag. The constructor enforces 0 < RiD < Dza < Gsl <= Kl, so
 * every difference used below is positive.
 */
using System;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Wagon3D;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D
{
	public sealed class NorraviaDynamicClearanceParameters
	{
		public NorraviaDynamicClearanceParameters(String filename, double kl, double gsl, double dza, double rid)
		{
			if(rid <= 0.0)
			{
				throw new ArgumentOutOfRangeException("rid", "rid=" + rid);
			}
			if(dza <= rid)
			{
				throw new ArgumentOutOfRangeException("dza", "dza=" + dza);
			}
			if(gsl <= dza)
			{
				throw new ArgumentOutOfRangeException("gsl", "gsl=" + gsl);
			}
			if(kl < gsl)
			{
				throw new ArgumentOutOfRangeException("kl", "kl=" + kl);
			}

			this.Filename = filename;
			this.Name = Path.GetFileNameWithoutExtension(filename);

			this.Kl = kl;
			this.Gsl = gsl;
			this.Dza = dza;
			this.RiD = rid;
		}

		// data

		public String Filename { get; }

		public String Name { get; }

		public double Kl { get; }

		public double Gsl { get; }

		public double Dza { get; }

		public double RiD { get; }

		// conversion and presentation

		/// <summary>
		/// Berechnet 3D Parameter anhand der gegebenen Daten.
		/// </summary>
		public Wagon3DParameters CreateWagon3D(bool inner)
		{
			double bcw = this.Dza;

			// *ugly* there is a big difference / a vertical step in draft 01 and draft 04
			double bLength = inner ? (Gsl - Dza) / 2.0 : (Kl - Dza) / 2.0;

			double tsa = this.RiD;

			return new Wagon3DParameters(Name, bcw, bLength, tsa);
		}

		// *ugly* use this...
		public Wagon CreateWagon(bool inner)
		{
			var tsa = this.RiD;
			var bogie1 = new Bogie(tsa);
			var bogie2 = new Bogie(tsa);
			double length = inner ? Gsl : Kl;
			// Both overhangs are equal, so the wagon's InnerJointDistance comes out as Dza. The
			// Wagon constructor still checks each overhang against its bogie.
			double overhang = (length - Dza) / 2.0;
			return new Wagon(length, bogie1, overhang, bogie2, overhang);
		}

		/// <summary>
		/// Beschreibung im invarianten Zahlenformat.
		/// </summary>
		public override String ToString()
		{
			// The invariant format keeps the decimal point independent of the system locale and
			// prints three decimals for each value.
			return String.Format(NumberFormatInfo.InvariantInfo,
								"KL={0:F3}m, " + "Gsl={1:F3}m, " + "Dza={2:F3}m, " + "RiD={3:F3}m",
								Kl, Gsl, Dza, RiD);
		}
	}
}
