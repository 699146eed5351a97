/*
 * Reads a plain "key=value" text file into Wagon3DParameters. It requires a positive BogieDistance
 * and a non-negative ExcessLength. BogieLength is optional and defaults to 0.
 */
using System;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Wagon3D;

namespace ValraVan.Core
{
    public class Wagon3DParameterReader
    {
        public const string FileExtension = ".wagon3D";
        public const string FileFilter = "3D Wagon Parameters|*" + FileExtension;

        private const string BogieDistanceKey = "BogieDistance";
        private const string ThrowKey = "ExcessLength";
        private const string BogieLengthKey = "BogieLength";

        public static Wagon3DParameters Load(string fileName)
        {            
            // The -1 sentinels make a missing BogieDistance or ExcessLength fail the check after
            // the loop.
            double bogieDistance = -1;
            double excessLength = -1;
            double bogieLength = 0;

            using (StreamReader sr = new StreamReader(fileName))
            {
                String line;
                // Reading stops at the first empty line or at end of file, so any lines after a
                // blank line are never read.
                while (!String.IsNullOrEmpty(line = sr.ReadLine()))
                {
                    // A line must split into exactly two parts, so "a=b=c" or a line with no '='
                    // throws. An empty key or empty value after trimming throws as well.
                    var items = line.Split('=');
                    if (items.Length != 2) { throw new InvalidDataException(line); }
                    string key = items[0].Trim();
                    string value = items[1].Trim();
                    if (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(value))
                    {
                        throw new InvalidDataException(line);
                    }
                    // Keys are matched case-sensitively. Unknown keys are ignored, and if a key
                    // repeats, its last value wins.
                    switch (key)
                    {
                        case BogieDistanceKey:
                            bogieDistance = Double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                            break;
                        case BogieLengthKey:
                            bogieLength = Double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                            break;
                        case ThrowKey:
                            excessLength = Double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }

            // BogieDistance must be strictly positive, while ExcessLength may be zero.
            if (bogieDistance <= 0.0 || excessLength < 0)
            {
                throw new InvalidDataException(fileName);
            }

            // The parameter set is named after the file name without folder or extension.
            return new Wagon3DParameters(Path.GetFileNameWithoutExtension(fileName), bogieDistance, excessLength, bogieLength);
        }
    }
}
