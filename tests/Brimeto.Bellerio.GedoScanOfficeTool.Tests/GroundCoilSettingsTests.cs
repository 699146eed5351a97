/*
 * Checks that GroundCoilSettings round-trips through its ini file. The test sets every value and
 * calls Save. It then changes the values in memory and calls Reload, and expects the saved values
 * back. The settings are opened on a file in a temporary directory, which Dispose deletes.
 */
using System;
using System.IO;
using System.Reflection;
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Xunit;

namespace Brimeto.Bellerio.GedoScanOfficeTool.Tests
{
    public sealed class GroundCoilSettingsTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("coilini").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        // The settings normally live in the user directory; the same class is opened on a temporary file.
        private GroundCoilSettings Open() =>
            (GroundCoilSettings)typeof(GroundCoilSettings)
                .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(string) })!
                .Invoke(new object[] { Path.Combine(_dir, "GroundCoil.ini") });

        [Fact]
        public void Tool_settings_are_saved_to_the_ini_file_and_read_back()
        {
            var settings = Open();
            settings.Orientation = GroundCoilOrientation.Free;
            settings.MeasurementReference = MeasurementReference.CenterOfTrack;
            settings.Shape = "coil";
            settings.MaxGap = 42.5;
            settings.NameFromBackGround = true;
            // Save has to write all five values to the file, because every one of them is checked
            // after the reload.
            settings.Save();

            // Values changed after saving are replaced by the file's on reload.
            settings.Orientation = GroundCoilOrientation.Flat;
            settings.MeasurementReference = MeasurementReference.LeftRail;
            settings.Shape = "other";
            settings.MaxGap = 1;
            settings.NameFromBackGround = false;
            // Reload reads the file back into the same instance, overwriting the values just set
            // in memory.
            settings.Reload();

            Assert.Equal(GroundCoilOrientation.Free, settings.Orientation);
            Assert.Equal(MeasurementReference.CenterOfTrack, settings.MeasurementReference);
            Assert.Equal("coil", settings.Shape);
            Assert.Equal(42.5, settings.MaxGap);
            Assert.True(settings.NameFromBackGround);
        }
    }
}
