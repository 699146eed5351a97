/*
 * Checks that ParserUtils.GuessCsvSeparators tells the column separator from the decimal separator
 * in sample lines. It must also skip lines that start with a given comment prefix, and throw
 * InvalidDataException when a single line offers nothing to decide by.
 */
using System.IO;
using Brimeto.Rw.Core.Utils;
using Xunit;

namespace Brimeto.Rw.Core.Tests
{
    public class ParserUtilsTests
    {
        [Theory]
        [InlineData("1,5;2,5", ';', ',')]
        [InlineData("1.5,2.5", ',', '.')]
        [InlineData("1.5;2.5", ';', '.')]
        public void GuessCsvSeparators_finds_column_and_decimal_separator(string line, char column, char decimalSeparator)
        {
            ParserUtils.GuessCsvSeparators(new[] { line, line }, out var c, out var d);

            Assert.Equal(column, c);
            Assert.Equal(decimalSeparator, d);
        }

        [Fact]
        public void GuessCsvSeparators_ignores_comment_lines()
        {
            // The comment line holds four semicolons, and skipping it leaves only ',' and '.' from
            // the data line.
            ParserUtils.GuessCsvSeparators(new[] { "# a;b;c;d;e", "1.5,2.5" }, out var c, out var d, "#");

            Assert.Equal(',', c);
            Assert.Equal('.', d);
        }

        [Fact]
        public void GuessCsvSeparators_refuses_input_without_a_rarest_character()
        {
            Assert.Throws<InvalidDataException>(() => ParserUtils.GuessCsvSeparators(new[] { "1.5" }, out _, out _));
        }
    }
}
