/*
 * Reads 3D wagon dimensions from a text file of key=value lines, parsed with invariant culture. It
 * returns them as Wagon3DParameters named after the file name without its extension. Unknown keys
 * are ignored, and malformed lines throw InvalidDataException. Values are validated only after
 * reading ends.
 */
using System;
using System.Globalization;
using System.IO;
using log4net;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Wagon3D;

namespace Brimeto.Rw.GedoScan2.IO.ClearanceProfiles.Wagon3D
{
	public static class Wagon3DParameterService
	{
		public const string FileExtension = ".wagon3D";
		public const string FileFilter = "3D Wagon Parameters|*" + FileExtension;

		public static Wagon3DParameters Load(string fileName)
		{
			Logger.InfoFormat("Loading '{0}'", fileName);
			// The -1 sentinels make a missing BogieDistance or ExcessLength fail validation.
			// BogieLength defaults to 0, which passes.
			var bogieDistance = -1.0;
			var rearVanIntersect = -1.0;
			var bogieLength = 0.0;

			using (var reader = new StreamReader(fileName))
			{
				while (true)
				{
					var line = reader.ReadLine();
					// Reading stops at end of file or at the first blank line.
					if (string.IsNullOrWhiteSpace(line))
					{
						break;
					}
					var parts = line.Split('=');
					// A line needs exactly one '=', so 'a=b=c' throws. A repeated key overwrites
					// its earlier value.
					if (parts.Length != 2)
					{
						throw new InvalidDataException(line);
					}
					var key = parts[0].Trim();
					var valueString = parts[1].Trim();

					if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(valueString))
					{
						throw new InvalidDataException(line);
					}

					switch (key)
					{
						case BogieDistanceKey:
							bogieDistance = double.Parse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture);
							break;
						case BogieLengthKey:
							bogieLength = double.Parse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture);
							break;
						case ThrowKey:
							rearVanIntersect = double.Parse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture);
							break;
					}
				}
			}

			// BogieDistance must be strictly positive, while the other two may be zero.
			if (bogieDistance <= 0.0 || rearVanIntersect < 0.0 || bogieLength < 0.0)
			{
				throw new InvalidDataException(fileName);
			}

			var p = new Wagon3DParameters(Path.GetFileNameWithoutExtension(fileName), bogieDistance, rearVanIntersect, bogieLength);
			Logger.Debug(p.ToString());
			return p;
		}

		private static readonly ILog Logger = LogManager.GetLogger(typeof(Wagon3DParameterService).Name);
		private const string BogieDistanceKey = "BogieDistance";
		private const string ThrowKey = "ExcessLength";
		private const string BogieLengthKey = "BogieLength";
	}
}
