/*
 * Maps track names to files under the project's tracks directory and to tree nodes, and writes
 * tracks to disk. Standalone tracks are stored as TracksDirectory/name.track. A measurement track
 * goes into a subfolder named after the measurement's UniqueName, with an optional "-reference"
 * companion file. Reads go through GetTrackNode, which searches root track files first and then
 * measurement nodes. GetTrackAsync polls that lookup until a node appears. The save methods build
 * the path first and return without writing when no path can be built.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;


namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services
{
    internal static class TrackService
    {
        /// <summary>
        /// Loops while the file's base name matches a tracks-root header, ignoring case under the
        /// current culture, and asks for a new name each round. Because the loop checks every
        /// entered name again, the returned name never clashes with a root header. Cancelling
        /// returns null. For example, "a.track" with an existing header "A" opens the dialog
        /// pre-filled with "a".
        /// </summary>
        internal static string GetUniqueHeaderFromFilename(string filename)
        {
            var root = GetProjectExplorer().TracksRootNode;
            var name = Path.GetFileNameWithoutExtension(filename);

            while (root.Any(a => string.Equals(a.Header, name, StringComparison.CurrentCultureIgnoreCase)))
            {
                // The validator gets the current root headers on every pass.
                var validator = new NameInputValidator(root.Select(s => s.Header).ToArray());

                var dlgVM = new TextInputDialog(Application.Current.MainWindow!,
                    "RenameDialog/Title",
                    "RenameDialog/Message",
                    validator)
                { Text = name };

                if (dlgVM.ShowDialog() != true)
                {
                    return null;
                }

                name = dlgVM.Text;
            }

            return name;
        }

        /// <summary>
        /// Returns null for a blank name or when no project is open. Otherwise "ref1" becomes
        /// TracksDirectory/ref1.track. No folder is created here.
        /// </summary>
        internal static string BuildAbsoluteFilename(string uniqueName)
        {
            if (string.IsNullOrWhiteSpace(uniqueName))
            {
                return null;
            }

            var project = GedoScan2Project.Current;
            if (project == null)
            {
                return null;
            }

            return Path.Combine(
                project.TracksDirectory,
                uniqueName + ".track");
        }

        /// <summary>
        /// For a measurement with UniqueName "m1", this gives TracksDirectory/m1/m1.track, or
        /// m1/m1-reference.track when referenceName is true. It returns null for a null node, a
        /// blank name or no open project.
        /// </summary>
        internal static string BuildAbsoluteFilename(MeasurementNodeViewModel measurementNode, bool referenceName = false)
        {
            var uniqueName = measurementNode?.UniqueName;
            if (string.IsNullOrWhiteSpace(uniqueName))
            {
                return null;
            }

            var project = GedoScan2Project.Current;
            if (project == null)
            {
                return null;
            }

            var trackFilename = referenceName
                ? uniqueName + "-reference.track"
                : uniqueName + ".track";

            return Path.Combine(
                project.TracksDirectory,
                uniqueName,
                trackFilename);
        }

        /// <summary>
        /// Returns the node's Track as it is, without waiting for content to load. It returns null
        /// when no node matches.
        /// </summary>
        internal static BSplineTrack GetTrack(string uniqueName)
        {
            return GetTrackNode(uniqueName)?.Track;
        }

        /// <summary>
        /// The lookup is repeated every 250 ms until a node appears or the timeout has passed.
        /// Elapsed time is checked before each delay, so a zero timeout means a single lookup. Once
        /// a node is found, WaitForContentAsync is awaited with no limit from this method.
        /// The polling delay resumes on the caller's context, so later lookups run on the calling thread.
        /// </summary>
        internal static async Task<BSplineTrack> GetTrackAsync(string uniqueName, TimeSpan timeout)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();

            var trackNode = GetTrackNode(uniqueName);

            while (trackNode is null && sw.Elapsed < timeout)
            {
                await Task.Delay(250);
                trackNode = GetTrackNode(uniqueName);
            }

            if (trackNode is null)
            {
                return null;
            }

            await trackNode.WaitForContentAsync().ConfigureAwait(false);
            return trackNode.Track;
        }

        /// <summary>
        /// Root track files are matched first by exact header. After that, measurement nodes match
        /// either on their own header or on "Mother-Child": a mother "IMU1" with child "run_2"
        /// matches "IMU1-run_2". Both comparisons are case-sensitive.
        /// </summary>
        private static TrackNodeViewModel GetTrackNode(string uniqueName)
        {
            var projectExplorer = GetProjectExplorer();

            var trackNode = projectExplorer.TracksRootNode.TrackFiles.FirstOrDefault(w => w.Header == uniqueName);
            if (trackNode is not null)
            {
                return trackNode;
            }

            var node = projectExplorer.MeasurementsRootNode.GetMeasurementNodes().FirstOrDefault(
                w => w.Header == uniqueName ||
                     w.MotherNode != null && w.MotherNode.Header + "-" + w.Header == uniqueName);

            return node?.TrackNode;
        }

        /// <summary>
        /// Returns true for any name with no root track file, including names that match nothing at
        /// all.
        /// </summary>
        public static bool IsMeasurementTrajectory(string uniqueName)
        {
            return !GetProjectExplorer().TracksRootNode.TrackFiles.Any(w => w.Header == uniqueName);
        }

        /// <summary>
        /// Returns silently when no path can be built. File.Create replaces an existing file but
        /// does not create TracksDirectory.
        /// </summary>
        internal static void SaveTrackAtRoot(BSplineTrack track, string uniqueName)
        {
            var absoluteFilename = BuildAbsoluteFilename(uniqueName);

            if (string.IsNullOrWhiteSpace(absoluteFilename))
            {
                return;
            }

            using var fs = File.Create(absoluteFilename);
            BSplineTrack.ToStream(track, fs);
        }

        /// <summary>
        /// Returns the main track's path, or null for a null node, a blank UniqueName or no open
        /// project. The reference file is written only when a reference track is given, and its
        /// path is not returned.
        /// </summary>
        internal static string SaveTrackWithMeasurement(BSplineTrack track, MeasurementNodeViewModel measurementNode, BSplineTrack? referenceTrack = null)
        {
            if (measurementNode is null)
            {
                return null;
            }

            var absoluteFilename = BuildAbsoluteFilename(measurementNode);

            if (string.IsNullOrWhiteSpace(absoluteFilename))
            {
                return null;
            }

            var fileInfo = new FileInfo(absoluteFilename);

            if (fileInfo.Exists)
            {
                fileInfo.Delete();
                fileInfo = new FileInfo(absoluteFilename);
            }

            // The measurement subfolder may not exist yet for a first save, and File.Create needs
            // the folder to exist.
            if (fileInfo.Directory is { Exists: false })
            {
                fileInfo.Directory.Create();
            }
            
            using (var fs = File.Create(absoluteFilename))
            {
                BSplineTrack.ToStream(track, fs);
            }

            if (referenceTrack is not null)
            {
                // The reference file goes into the same subfolder prepared above, so no folder
                // check is repeated.
                var absoluteFilenameReference = BuildAbsoluteFilename(measurementNode, referenceName: true);

                using var fs = File.Create(absoluteFilenameReference);
                BSplineTrack.ToStream(referenceTrack, fs);
            }

            return absoluteFilename;
        }

        /// <summary>
        /// Saves the track under the tracks root. Does nothing if an equal track is
        /// already registered, or when <paramref name="track"/> / <paramref name="name"/> are invalid.
        /// </summary>
        /// <returns>True if the track was written; false otherwise.</returns>
        internal static bool SaveReferenceTrackGlobally(BSplineTrack track, string name)
        {
            if (track is null || string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            // The duplicate test uses track.Equals on each root node's Track and ignores names. A
            // different track saved under an existing name therefore replaces that file.
            var alreadyPersisted = GetProjectExplorer().TracksRootNode.TrackFiles
                .Any(node => track.Equals(node.Track));
            if (alreadyPersisted)
            {
                return false;
            }

            SaveTrackAtRoot(track, name);
            return true;
        }

        private static ProjectExplorerTool GetProjectExplorer()
        {
            return ProjectExplorerTool.Instance ??
                   throw new System.InvalidOperationException("ProjectExplorerTool.Instance is null");
        }
    }
}
