/*
 * Writes two files into the common clearance folder, one with a random extension and one with an
 * extra letter after that extension, and checks that only the exact extension is listed. Both
 * files are deleted in finally.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Tests
{
    public class ProfileServiceTests
    {
        [Fact]
        public void Custom_clearance_profiles_are_listed_by_extension_from_the_common_folder()
        {
            // A random eight-character extension keeps files already in the shared folder from
            // matching.
            var extension = ".t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var wanted = Path.Combine(ProfileService.CommonClearanceDirectory, "gauge" + extension);
            // This name ends in the extension plus "x", so it must not be listed.
            var other = Path.Combine(ProfileService.CommonClearanceDirectory, "gauge" + extension + "x");
            File.WriteAllText(wanted, "");
            File.WriteAllText(other, "");
            try
            {
                Assert.Equal(new[] { wanted }, ProfileService.EnumerateCustomClearanceProfiles(extension).ToArray());
            }
            finally
            {
                File.Delete(wanted);
                File.Delete(other);
            }
        }
    }
}
