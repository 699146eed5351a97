/*
 * Checks the track file panel and the object-name helper. Each test gets its own temporary folder
 * of empty files, created by the constructor and removed by Dispose, and panel code runs on the
 * shared UI thread. The files are empty, so these tests rely on the file names and the files
 * existing.
 */
using System;
using System.IO;
using System.Threading;
using ValraVan.UI.LiraExport.Constants;
using ValraVan.UI.LiraExport.Internal;
using Xunit;

using ValraVan.Tests;

namespace ValraVan.UI.LiraExport.Tests
{
    public class TrackFilesPanelTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public TrackFilesPanelTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Creates an empty file and returns its full path.
        /// </summary>
        private string File(string name)
        {
            var path = Path.Combine(_folder, name);
            System.IO.File.WriteAllText(path, "");
            return path;
        }

        [Fact]
        public void Choosing_the_axis_file_fills_in_gradient_and_cant_files_beside_it()
        {
            var axis = File("track.tdt");
            var gradient = File("track.hdt");
            var cant = File("track.udt");
            UiThread.Run(() =>
            {
                // IsStrictChecking is set in the initializer, before any file is chosen, so the
                // validity checks below run under strict checking.
                using (var panel = new GedoTrackFilesPanel { IsStrictChecking = true })
                {
                    var changes = 0;
                    // Counts UserInputChanged events. Assigning the axis path must raise the event
                    // exactly once, even though the assignment also fills the gradient and cant
                    // paths.
                    panel.UserInputChanged += (s, e) => changes++;
                    Assert.False(panel.IsValid);

                    // The gradient and cant files are found beside track.tdt through the shared
                    // base name track.
                    panel.HorizontalAlignmentFile = axis;

                    Assert.Equal(gradient, panel.VerticalAlignmentFile);
                    Assert.Equal(cant, panel.CantFile);
                    Assert.True(panel.IsValid);
                    Assert.True(panel.IsComplete);
                    Assert.Equal(1, changes);
                }
            });
        }

        [Fact]
        public void The_chainage_references_count_only_with_a_chainage_file()
        {
            var chainage = File("chainage.tdt");
            UiThread.Run(() =>
            {
                using (var panel = new GedoTrackFilesPanel())
                {
                    // Without a chainage file, the getter reports false even after true was
                    // assigned.
                    panel.VerticalAlignmentRefersToChainage = true;
                    Assert.False(panel.VerticalAlignmentRefersToChainage);

                    // Once a chainage file is set, the earlier true for the gradient takes effect.
                    // The cant flag was never set, so it stays false.
                    panel.ChainageFile = chainage;
                    Assert.True(panel.VerticalAlignmentRefersToChainage);
                    Assert.False(panel.CantRefersToChainage);
                }
            });
        }

        [Fact]
        public void The_object_name_is_written_without_non_ascii_letters()
        {
            // ToAscii drops the non-ASCII letter rather than replacing it. Find must resolve both
            // spellings to the same entry.
            Assert.Equal("B-Tafel", StrGegenst.ToAscii("BÜ-Tafel"));
            Assert.Equal(StrGegenst.Find("BÜ-Tafel"), StrGegenst.Find(StrGegenst.ToAscii("BÜ-Tafel")));
        }
    }
}
