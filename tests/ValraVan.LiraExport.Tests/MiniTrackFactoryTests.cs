using System;
using System.IO;
using ValraVan.LiraExport.Minitrack;
using Xunit;

namespace ValraVan.LiraExport.Tests
{
    public class MiniTrackFactoryTests
    {
        private static string File(string ext, params string[] lines)
        {
            string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
            System.IO.File.WriteAllLines(f, lines);
            return f;
        }

        /// <summary>
        /// A straight of 100 m heading east, then a clothoid of 50 m to radius 200 to the right
        /// along which the right rail is raised to 0.1 m.
        /// </summary>
        [Fact]
        public void MiniTrackOfTheElementsAroundAStation()
        {
            var factory = new MiniTrackFactory(
                File(".tdt", "0 0 0 0 0 0 0 0", "0 1000 2000 100 0 100 0 0", "100 1100 2000 100 2 50 0 200"),
                File(".hdt", "1", "0 100 0", "150 101.5 0"),
                File(".udt", "0 -0.75 0 0.75 0 0", "100 -0.75 0 0.75 0 0", "150 -0.75 0 0.75 0.1 0"),
                null, false, false);

            string miniTrack = factory.CreateMiniTrack(90);

            Assert.Equal("-90/2*100*0*0/4*50*0,200*0,100/r=200/u=100/", miniTrack);
            Assert.Equal(1090, factory.Easting, 3);
        }
    }
}
