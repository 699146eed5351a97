using ValraVan.PriviRio.RecordTypes;
using Xunit;

namespace ValraVan.PriviRio.Tests
{
    public class RecordTests
    {
        [Fact]
        public void SeparatorLines_HoldTheirFieldsWithOneSpaceBetween()
        {
            Assert.Equal("     0      0", new ElronorPreamble().StringValue);
            Assert.Equal("-99999 -99999", new ElronorPostamble().StringValue);
        }
    }
}
