/*
 * Tests FolderContainsProjects on a temporary base folder with three subfolders: ProjA holding
 * ScanAnalysis, ProjB holding 5_Profiles, and Other holding Scans. Only ProjA and ProjB come back
 * as projects, so a ScanAnalysis or 5_Profiles subfolder marks a project and a Scans subfolder
 * does not.
 */
using System;
using System.IO;
using Xunit;

namespace ValraVan.Tests
{
    public class ProjectFolderTests : IDisposable
    {
        private readonly string _base = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ProjectFolderTests()
        {
            Directory.CreateDirectory(Path.Combine(_base, "ProjA", "ScanAnalysis"));
            Directory.CreateDirectory(Path.Combine(_base, "ProjB", "5_Profiles"));
            Directory.CreateDirectory(Path.Combine(_base, "Other", "Scans"));
        }

        public void Dispose()
        {
            Directory.Delete(_base, true);
        }

        [Fact]
        public void The_base_folder_lists_the_projects_that_hold_analysis_folders()
        {
            var errmsg = "";
            var projects = FunctionsAll.FolderContainsProjects(_base, ref errmsg);

            // An ordinal sort keeps the assertion free of directory listing order.
            projects.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { "ProjA", "ProjB" }, projects);
            Assert.Equal("", errmsg);
        }

        [Fact]
        public void A_missing_folder_gives_no_projects_and_a_tagged_message()
        {
            var errmsg = "";
            var projects = FunctionsAll.FolderContainsProjects(Path.Combine(_base, "missing"), ref errmsg);

            Assert.Empty(projects);
            // A missing folder gives an empty list, not null, and errmsg ends with the tag
            // (FunAll-1).
            Assert.EndsWith("(FunAll-1)", errmsg);
        }
    }
}
