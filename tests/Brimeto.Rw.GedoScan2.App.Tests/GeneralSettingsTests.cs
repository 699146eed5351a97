/*
 * Checks the twist base rule of the general settings dialog's view model.
 */
using System.Linq;
using Brimeto.Rw.GedoScan2.App.Windows;
using Xunit;

namespace Brimeto.Rw.GedoScan2.App.Tests
{
    public class GeneralSettingsTests
    {
        [Fact]
        public void General_settings_dialog_refuses_a_twist_base_below_one_millimetre()
        {
            ProgramSettings.Load();
            var vm = new GeneralSettingsViewModel();

            // A value of 0.0005 must raise an error on TwistBase, and 1.5 must clear it at the
            // next ValidateAll.
            vm.TwistBase = 0.0005;
            vm.ValidateAll();
            Assert.True(vm.HasErrors);
            Assert.NotEmpty(vm.GetErrors(nameof(vm.TwistBase)).Cast<object>());

            vm.TwistBase = 1.5;
            vm.ValidateAll();
            Assert.Empty(vm.GetErrors(nameof(vm.TwistBase)).Cast<object>());
        }
    }
}
