/*
 * Lists the separators a delimited track file can use, and maps each one to its character and to a
 * ranking number.
 */
using System;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportGenericCsv.Enums
{
    /// <summary>
    /// The declaration order fixes the underlying values, Tab 0 to Comma 3, and
    /// ImportCsvTrackFormat mixes these into its hash code.
    /// </summary>
    public enum ColumnSeparator
    {
        Tab,
        Space,
        Semicolon,
        Comma
    }

    public static class ColumnSeparatorExtensions
    {
        public static char ToCharacter(this ColumnSeparator separator)
        {
            switch (separator)
            {
                case ColumnSeparator.Tab:
                    return '\t';
                case ColumnSeparator.Space:
                    return ' ';
                case ColumnSeparator.Semicolon:
                    return ';';
                case ColumnSeparator.Comma:
                    return ',';
                default:
                    // A value cast from an integer outside the four members throws here instead of
                    // yielding a character.
                    throw new ArgumentOutOfRangeException(nameof(separator), separator, null);
            }
        }

        /// <summary>
        /// Ranks Tab highest at 3, then Semicolon at 2, Space at 1 and Comma at 0, which differs
        /// from the declaration order; a value outside the enum gets -1 instead of throwing as
        /// ToCharacter does.
        /// </summary>
        public static int GetPriority(this ColumnSeparator separator)
        {
            switch (separator)
            {
                case ColumnSeparator.Tab:
                    return 3;
                case ColumnSeparator.Semicolon:
                    return 2;
                case ColumnSeparator.Space:
                    return 1;
                case ColumnSeparator.Comma:
                    return 0;
                default:
                    return -1;
            }
        }
    }
}
