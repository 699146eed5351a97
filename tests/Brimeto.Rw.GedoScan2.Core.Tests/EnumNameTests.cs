using System;
using System.Linq;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Core.Tests
{
    public class EnumNameTests
    {
        /// <summary>
        /// The template list shows export types by name and parses them back; other spellings of a
        /// member must not replace its own name.
        /// </summary>
        [Fact]
        public void EnumsWithOtherSpellingsPrintTheirOwnMemberNames()
        {
            Assert.Equal(new[] { "None", "Dxf", "WinLue", "BaneDanmark", "ClearRoute", "GeoTiff", "Collision", "Pointcloud", "Tid", "Rc" },
                Enum.GetValues<ExportType>().Distinct().Select(v => v.ToString()));
            Assert.Equal(ExportType.BaneDanmark, Enum.Parse<ExportType>(ExportType.ElroNor.ToString()));
            Assert.Equal(("Track", "Ready"), (MeasurementMode.TrackCenter.ToString(), CollisionStatus.Idle.ToString()));
        }
    }
}
