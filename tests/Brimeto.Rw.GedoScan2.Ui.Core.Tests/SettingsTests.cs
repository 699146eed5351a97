/*
 * Colour settings saved to a fresh INI file come back after being overwritten in memory and
 * reloaded, including a colour with alpha 128.
 */
using System.Drawing;
using System.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Colours_saved_to_the_ini_file_load_back()
        {
            var file = Path.Combine(TestFolders.UseFreshUserFolder(), "Colors.ini");
            // Instance is a shared singleton, so Load points it at this test's file.
            var settings = BaseSettings<ColorSettings>.Instance;
            settings.Load(file);

            settings.Profile2DPolyLineColor = Color.FromArgb(255, 12, 34, 56);
            settings.Analysis3DTrainCollisionColor = Color.FromArgb(128, 1, 2, 3);
            settings.Save();

            settings.Profile2DPolyLineColor = Color.White;
            settings.Analysis3DTrainCollisionColor = Color.White;
            settings.Reload();

            Assert.Equal(Color.FromArgb(255, 12, 34, 56), settings.Profile2DPolyLineColor);
            Assert.Equal(Color.FromArgb(128, 1, 2, 3), settings.Analysis3DTrainCollisionColor);
        }
    }
}
