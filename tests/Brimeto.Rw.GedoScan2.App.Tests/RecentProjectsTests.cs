/*
 * Checks that the recent projects list leaves out entries whose files no longer exist.
 */
using System;
using System.IO;
using Brimeto.Rw.GedoScan2.App.Jumplist;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Xunit;

namespace Brimeto.Rw.GedoScan2.App.Tests
{
    public class RecentProjectsTests
    {
        [Fact]
        public void Recent_projects_are_read_from_the_user_folder_without_the_projects_that_are_gone()
        {
            // The user folder follows XDG_CONFIG_HOME here, so the test writes into a temporary one.
            var home = Directory.CreateTempSubdirectory("recent").FullName;
            // The variable is set before Appdata.UserDirectory is read below, so the list file
            // lands in the temporary folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            var kept = Path.Combine(home, "kept.gs2");
            File.WriteAllText(kept, "");
            var gone = Path.Combine(home, "gone.gs2");
            // gone.gs2 is listed first but is never created, so only kept.gs2 must come back.
            File.WriteAllLines(Path.Combine(Appdata.UserDirectory, "RecentProjects.txt"), new[] { gone, kept });

            Assert.Equal(new[] { kept }, JumpListManager.RecentProjects);
        }
    }
}
