using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Windows;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Tests
{
    /// <summary>
    /// The add/edit dialog of the custom profile list: a chainage on the track and a thickness in
    /// range give a profile evaluated on the track; anything else is an error and gives none.
    /// </summary>
    public class CustomProfileTests
    {
        [Fact]
        public void ValidChainageGivesProfileOnTrack()
        {
            var vm = new EditCustomProfileViewModel(ProfileTextOutputTests.StraightTrack())
            {
                Chainage = new Station(1050),
                Thickness = 0.5,
            };

            var profile = vm.CreateCustomProfile();

            Assert.NotNull(profile);
            Assert.True(profile.IsValid);
            Assert.Equal(0.5, profile.Thickness);
            Assert.Equal(1050, profile.InternalStation, 6);
        }

        [Fact]
        public void ChainageOffTrackMissingOrThicknessOutOfRangeIsRejected()
        {
            var vm = new EditCustomProfileViewModel(ProfileTextOutputTests.StraightTrack()) { Chainage = new Station(1200) };
            Assert.True(vm.HasErrors);
            Assert.Null(vm.CreateCustomProfile());

            vm.Chainage = null;
            Assert.True(vm.HasErrors);

            vm.Chainage = new Station(1010);
            Assert.False(vm.HasErrors);
            vm.Thickness = 0;
            Assert.True(vm.HasErrors);
        }
    }
}
