/*
 * Links a section's station to a chainage line, then unlinks it with null, and checks that the
 * station value is kept each time.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.Utilities;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Tests
{
    public class SectionMetaDataTests
    {
        [Fact]
        public void The_section_station_is_linked_to_the_chainage_line_of_its_track()
        {
            var line = new ChainageLine(new[] { new Point3D(0, 0, 0), new Point3D(100, 0, 0) }, 1000, 1100);
            var section = new SectionMetaDataObject { Station = new Station(1050.0), Track = "T1" };

            section.LinkChainageLine(line);

            Assert.Same(line, section.Station.Value.GetChainageLine());
            Assert.Equal(1050.0, section.Station.Value.Value);

            // Passing null removes the link but keeps the station.
            section.LinkChainageLine(null);
            Assert.Null(section.Station.Value.GetChainageLine());

            // A section without a station still has none after linking.
            var empty = new SectionMetaDataObject();
            empty.LinkChainageLine(line);
            Assert.Null(empty.Station);
        }
    }
}
