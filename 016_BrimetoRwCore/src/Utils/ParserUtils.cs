/*
 * Guesses the column and decimal separators of CSV text by counting semicolons, commas and dots
 * over all lines and treating the rarest of the three as the one not in use. The overload with
 * comment prefixes filters lines lazily and hands them to the counting method.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.Core.Utils
{
    /// <summary>
    /// parsing utilities
    /// </summary>
    public static class ParserUtils
    {
        const char Semicolon = ';';
        const char Comma = ',';
        const char Dot = '.';

        /// <summary>
        /// tries to guess the korrect csv separators from reading the whole input
        /// </summary>
        public static void GuessCsvSeparators(IEnumerable<string> lines, out char columnSeparator, out char decimalSeparator)
        {
            var semicolons = 0;
            var commas = 0;
            var dots = 0;

            foreach (var line in lines)
            {
                for (var i = 0; i < line.Length; i++)
                {
                    var c = line[i];
                    switch (c)
                    {
                    case Semicolon:
                        semicolons++;
                        continue;
                    case Comma:
                        commas++;
                        continue;
                    case Dot:
                        dots++;
                        continue;
                    }
                }
            }

            // first try to figure out the decimal separator, and
            // determine the column separator based on that (works for files that have decimal separators)
            if (dots < semicolons && dots < commas)
            {
                // Dots are strictly the rarest, so commas are taken as decimals; "1,5;2,5" has 2
                // commas, 1 semicolon and 0 dots.
                columnSeparator = Semicolon;
                decimalSeparator = Comma;
                return;
            }

            if (semicolons < commas && semicolons < dots ||
                semicolons == 0 && dots == 0 && commas >= 2)
            {
                // Reached when semicolons are strictly the rarest, as in "1.5,2.5" with 0
                // semicolons, 1 comma and 2 dots, or when only commas appear, at least two of
                // them.
                columnSeparator = Comma;
                decimalSeparator = Dot;
                return;
            }

            if (commas < semicolons && commas < dots ||
                semicolons >= 2 && commas == 0 && dots == 0)
            {
                // Reached when commas are strictly the rarest, or when only semicolons appear, at
                // least two of them.
                columnSeparator = Semicolon;
                decimalSeparator = Dot;
                return;
            }

            // Ties leave no rarest character, for example empty input, or "1.5" with one dot and
            // nothing else.
            throw new InvalidDataException(
                $"Failed to guess csv separators, found {semicolons} semicolons, {commas} commas, and {dots} dots.");
        }

        /// <summary>
        /// tries to guess the korrect csv separators from reading the whole input, ignoring lines that start with one of the commentPrefixes
        /// </summary>
        public static void GuessCsvSeparators(IEnumerable<string> lines, out char columnSeparator, out char decimalSeparator, params string[] commentPrefixes)
        {
            // The filter runs as the counting loop enumerates, so the input is read only once.
            GuessCsvSeparators(lines.Where(w => !IsComment(w, commentPrefixes)), out columnSeparator, out decimalSeparator);
        }

        static bool IsComment(string line, string[] commentPrefixes)
        {
            foreach (var comment in commentPrefixes)
            {
                // The first prefix that matches marks the line as a comment.
                if (line.StartsWith(comment))
                    return true;
            }

            return false;
        }
    }
}
