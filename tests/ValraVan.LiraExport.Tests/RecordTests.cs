/*
 * Checks the fixed-column LiraExport records: Rt4003's column layout, Rt2603's date under a
 * culture with a non-Gregorian calendar, Rt3003's text checks, and Validate.
 */
using System;
using System.Globalization;
using System.Threading;
using ValraVan.LiraExport.RecordTypes;
using Xunit;

namespace ValraVan.LiraExport.Tests
{
    public class RecordTests
    {
        [Fact]
        public void Rt4003_WritesEachFieldIntoItsColumns()
        {
            // Arguments: number 7, then the two coordinates 1.25 and -0.5.
            var line = new Rt4003(7, 1.25, -0.5).StringValue;

            // The field widths add up to 51: 4 + 13 + 4 + 8 + 8 + 13 + 1.
            Assert.Equal(51, line.Length);
            Assert.Equal("4003", line.Substring(0, 4));
            Assert.Equal("  0         0", line.Substring(4, 13));
            Assert.Equal("   7", line.Substring(17, 4));
            // Three decimals, right-aligned in eight characters: 1.25 becomes "   1.250".
            Assert.Equal("   1.250", line.Substring(21, 8));
            Assert.Equal("  -0.500", line.Substring(29, 8));
            Assert.Equal(new string(' ', 13), line.Substring(37, 13));
            Assert.Equal("D", line.Substring(50, 1));
        }

        [Fact]
        public void Rt2603_MessDatumUnderACultureWithTheBuddhistCalendar_KeepsTheGregorianYear()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // th-TH uses the Thai Buddhist calendar, in which 2024 is year 2567; the record must
            // still write 2024.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            // The finally block restores the culture, so later tests on this thread keep their own
            // formatting.
            try
            {
                var record = new Rt2603 { MessDatum = new DateTime(2024, 5, 17) };
                // The date is written as ddMMyyyy in columns 21 to 28.
                Assert.Equal("17052024", record.StringValue.Substring(21, 8));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Text_NonAsciiOrLongerThanTheField_IsRejected()
        {
            var record = new Rt3003();
            // A non-ASCII character ("Ä") and a text one character longer than
            // MiniTrackStringLength are both rejected when set.
            Assert.Throws<ArgumentException>(() => record.Trasse = "Bogen Ä");
            Assert.Throws<ArgumentException>(() => record.Trasse = new string('x', Rt3003.MiniTrackStringLength + 1));
        }

        [Fact]
        public void Validate_FieldThatMayNotBeEmptyAndWasNeverSet_Throws()
        {
            var record = new Rt3003();
            // A record whose required field was never set fails Validate; the constructed record
            // with 1 and "R 500" passes without throwing.
            Assert.Throws<InvalidOperationException>(() => record.Validate());
            new Rt3003(1, "R 500").Validate();
        }
    }
}
