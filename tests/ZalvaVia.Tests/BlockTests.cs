/*
 * Cloning the dimension arrow block list gives independent blocks: adding a line to the copy's
 * Arrow block grows only the copy, from two objects to three.
 */
using Xunit;
using ZalvaVia;

namespace ZalvaVia.Tests
{
    public class BlockTests
    {
        [Fact]
        public void SiBlockList_Clone_EditingACopiedBlockLeavesTheOriginal()
        {
            var blocks = SiGeoDimension.InitDimensionArrows();
            var copy = blocks.Clone();

            copy.GetBlock("Arrow").AddObject(new SiGeoLine());

            Assert.Equal(2, blocks.GetBlock("Arrow").ObjLists.Count);
            Assert.Equal(3, copy.GetBlock("Arrow").ObjLists.Count);
        }
    }
}
