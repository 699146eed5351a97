/*
 * Checks the lower far-plane limit and the upper collision palette depth limit of the view
 * settings dialog's view model.
 */
using System.Linq;
using Brimeto.Rw.GedoScan2.App.Windows;
using Xunit;

namespace Brimeto.Rw.GedoScan2.App.Tests
{
    public class ViewSettingsTests
    {
        [Fact]
        public void View_settings_dialog_refuses_a_far_plane_below_150_and_a_collision_palette_deeper_than_5()
        {
            ProgramSettings.Load();
            var vm = new ViewSettingsViewModel { FarPlaneDistance = 100, CollisionColorPaletteDepth = 6 };

            vm.ValidateAll();
            Assert.NotEmpty(vm.GetErrors(nameof(vm.FarPlaneDistance)).Cast<object>());
            Assert.NotEmpty(vm.GetErrors(nameof(vm.CollisionColorPaletteDepth)).Cast<object>());

            // A far plane of 150 and a depth of 1 both pass, so the far-plane limit itself is
            // allowed.
            vm.FarPlaneDistance = 150;
            vm.CollisionColorPaletteDepth = 1;
            vm.ValidateAll();
            Assert.False(vm.HasErrors);
        }
    }
}
