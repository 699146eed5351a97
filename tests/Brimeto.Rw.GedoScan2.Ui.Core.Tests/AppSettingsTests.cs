/*
 * Saves a set of display and export settings to a fresh INI file, changes some of them in memory,
 * reloads, and checks that the saved values come back. After the changes and the save, the
 * registered listener has heard exactly one notification, and it carries the same settings object.
 * The fresh user folder keeps earlier runs from supplying values.
 */
using System.Collections.Generic;
using System.IO;
using Brimeto.Rw.GedoScan2.Core;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Tests
{
    public class AppSettingsTests
    {
        /// <summary>
        /// Records every settings object it is notified with, in order.
        /// </summary>
        private sealed class Listener : IAppSettingsAware
        {
            public readonly List<AppSettings> Heard = new List<AppSettings>();

            public void OnSettingsChanged(AppSettings settings) => Heard.Add(settings);
        }

        [Fact]
        public void Settings_are_kept_in_the_ini_file_and_display_changes_reach_the_listeners()
        {
            var file = Path.Combine(TestFolders.UseFreshUserFolder(), "GedoScanOffice2.ini");
            AppSettings.Load(file);
            var settings = AppSettings.Default;
            var listener = new Listener();
            AppSettings.Register(listener);

            // The flag is toggled, so the saved value differs from the loaded one whatever that
            // was.
            settings.RenderingAmbientShading = !settings.RenderingAmbientShading;
            var shading = settings.RenderingAmbientShading;
            settings.OxyPlotCoordinateSystem = OxyPlotCoordinateSystem.World;
            // The system separators are turned off, so GetCsvExportSettings returns the explicit
            // separators set below.
            settings.ExportCsvSeparatorsFromSystem = false;
            settings.ExportCsvColumnSeparator = "|";
            settings.ExportCsvDecimalSeparator = ",";
            // 255 is a tag like any other and is read back
            settings.AcceptedPointFilterTags = new byte[] { 3, 255, 7 };
            settings.Save();

            // Exactly one notification arrives, and it is for the same settings object.
            Assert.Equal(new[] { settings }, listener.Heard);

            // These changes are made after the save and are thrown away by Reload.
            settings.RenderingAmbientShading = !shading;
            settings.OxyPlotCoordinateSystem = OxyPlotCoordinateSystem.Track;
            settings.ExportCsvColumnSeparator = ";";
            settings.Reload();

            Assert.Equal(shading, settings.RenderingAmbientShading);
            Assert.Equal(OxyPlotCoordinateSystem.World, settings.OxyPlotCoordinateSystem);
            // Returns the column separator and a number format whose decimal separator is the
            // configured one.
            var (column, number) = settings.GetCsvExportSettings();
            Assert.Equal("|", column);
            Assert.Equal(",", number.NumberDecimalSeparator);
            Assert.Equal(new byte[] { 3, 255, 7 }, settings.AcceptedPointFilterTags);
        }
    }
}
