using System.IO;
using System.Linq;
using Brimeto.Rw.GedoScan2.App.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.Core;
using Xunit;

namespace Brimeto.Rw.GedoScan2.App.Tests
{
    public class GeneralSettingsTests
    {
        [Fact]
        public void General_settings_dialog_refuses_a_twist_base_below_one_millimetre()
        {
            // The program loads its settings at start; here they come from a temporary file.
            var dir = Directory.CreateTempSubdirectory("settings").FullName;
            AppSettings.Load(Path.Combine(dir, "GedoScanOffice2.ini"));
            WpfCoreSettings.Load(Path.Combine(dir, "Core.ini"));
            var vm = new GeneralSettingsViewModel();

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
