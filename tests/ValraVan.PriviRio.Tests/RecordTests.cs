/*
 * Checks the fixed text of the PriviRio separator records and the header date under a culture that
 * uses the Thai Buddhist calendar.
 */
using System;
using System.Globalization;
using System.Threading;
using ValraVan.PriviRio.RecordTypes;
using Xunit;

namespace ValraVan.PriviRio.Tests
{
    public class RecordTests
    {
        [Fact]
        public void SeparatorLines_HoldTheirFieldsWithOneSpaceBetween()
        {
            // Each line is two six-character fields with one space between, 13 characters in all.
            Assert.Equal("     0      0", new ElronorPreamble().StringValue);
            Assert.Equal("-99999 -99999", new ElronorPostamble().StringValue);
        }

        [Fact]
        public void HeaderDate_UnderACultureWithTheBuddhistCalendar_KeepsTheGregorianYear()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under th-TH the year would become 2567; the header must still write 2024.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                var header = new ElronorHeader { Date = new DateTime(2024, 5, 17) };
                // The date is written as dd/MM/yyyy in columns 26 to 35; the finally block
                // restores the thread culture.
                Assert.Equal("17/05/2024", header.StringValue.Substring(26, 10));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
