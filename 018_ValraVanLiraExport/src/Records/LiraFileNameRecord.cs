/*
 * Writes a file name into a column with the dot removed and the extension in upper case. A null or
 * whitespace-only value passes through unchanged, and every other value must end in a
 * three-character extension.
 */
using System;

namespace ValraVan.LiraExport.Records
{
    public class LiraFileNameRecord : LiraRecord<string>
    {
        public LiraFileNameRecord(string name, int from, int to) : this(name, from, to, false)
        {
        }

        public LiraFileNameRecord(string name, int from, int to, bool allowEmpty)
            : base(name, from, to, allowEmpty, true, ' ')
        {
        }

        protected override string ConvertValueToString(string rawValue)
        {
            if (rawValue == null || rawValue.Trim().Length == 0)
                return rawValue;

            var extensionIndex = rawValue.LastIndexOf('.');

            // The last dot must be the fourth character from the end. "a.b.tif" passes because its
            // last dot is at index 3 and its length is 7; "scan.tiff" throws.
            if (extensionIndex != rawValue.Length - 4)
            {
                throw new ArgumentException(String.Format("{0}: filename '{1}' does not have a 3-character extension", Name, rawValue));
            }

            var fileName = rawValue.Substring(0, extensionIndex);
            var extension = rawValue.Substring(extensionIndex + 1).ToUpper();

            // "scan01.jpg" becomes "scan01JPG"; the dot itself is not written.
            return fileName + extension;
        }
    }
}
