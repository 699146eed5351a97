/*
 * Keeps up to ten recently loaded project paths, newest first, and stores them one per line in a
 * text file in the user directory. The static constructor loads that file and subscribes to
 * project-loaded messages. Each load moves the path to the front or inserts it there, adds new
 * paths to the Windows jump list and rewrites the file. Paths the user removes from the jump list
 * are dropped and saved too.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Shell;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;


namespace Brimeto.Rw.GedoScan2.App.Jumplist
{
    public static class JumpListManager
    {

        private static readonly ILog Logger = LogManager.GetLogger("JumpListManager");

        private static readonly string RecentProjectsFileName;
        private static readonly ObservableCollection<string> RecentProjectsCollection;

        static JumpListManager()
        {
            RecentProjectsFileName = Path.Combine(Appdata.UserDirectory, "RecentProjects.txt");
            RecentProjectsCollection = new ObservableCollection<string>();
            // The wrapper must exist before EnsureLoaded runs, because EnsureLoaded reads
            // RecentProjects to decide whether to load.
            RecentProjects = new ReadOnlyObservableCollection<string>(RecentProjectsCollection);
            EnsureLoaded();
            MessageBus.ProjectLoaded += MessageBusOnProjectLoaded;
        }

        internal static void EnsureLoaded()
        {
            // Loads only while the list is empty, so repeated calls don't append the file's
            // entries a second time.
            if (RecentProjects == null || RecentProjects.Count == 0)
            {
                LoadFromFile();
            }
        }

        public static ReadOnlyObservableCollection<string> RecentProjects { get; }

        internal static void OnJumpItemsRejected(object sender, JumpItemsRejectedEventArgs e)
        {
            Logger.Warn("JumpItemsRejected");

            // Min guards against the rejected items and the reasons having different lengths,
            // since the two are paired by index.
            int count = Math.Min(e.RejectedItems.Count, e.RejectionReasons.Count);

            for (int index = 0; index < count; index++)
            {
                var rejectedItem = e.RejectedItems[index];
                var rejectionReason = e.RejectionReasons[index];
                Logger.WarnFormat("{0} {1} rejected because {2}.", rejectedItem, rejectedItem.CustomCategory, rejectionReason);
            }
        }

        internal static void OnJumpItemsRemovedByUser(object sender, JumpItemsRemovedEventArgs e)
        {
            Logger.InfoFormat("JumpItemsRemovedByUser {0} items removed", e.RemovedItems.Count);

            foreach (var jumpPath in e.RemovedItems)
            {
                // Only JumpPath entries carry a path; other jump item kinds give null and are
                // skipped.
                var s = (jumpPath as JumpPath)?.Path;
                if (s != null && RecentProjectsCollection.Contains(s))
                {
                    RecentProjectsCollection.Remove(s);
                }
            }

            SaveToFile();
        }

        private static void MessageBusOnProjectLoaded(object sender, ProjectChangedEventArgs e)
        {
            string file = e.Project.Filename;

            if (!RecentProjectsCollection.Contains(file))
            {
                // Newest goes first. With ten entries already present, this insert shifts the
                // oldest to index 10, which the check below removes, so at most ten remain.
                RecentProjectsCollection.Insert(0, file);
                JumpList.AddToRecentCategory(file);
                if (RecentProjectsCollection.Count > 10)
                {
                    RecentProjectsCollection.RemoveAt(10);
                }
            }
            else
            {
                // A known path moves to the front instead of being duplicated, and the jump list
                // is left unchanged in this branch.
                int oldIndex = RecentProjectsCollection.IndexOf(file);
                RecentProjectsCollection.Move(oldIndex, 0);
            }

            SaveToFile();
        }


        private static void LoadFromFile()
        {
            if (File.Exists(RecentProjectsFileName))
            {
                Logger.InfoFormat("Loading list of recent projects from '{0}'", RecentProjectsFileName);

                using var reader = new StreamReader(RecentProjectsFileName);
                while (reader.ReadLine() is { } s)
                {
                    // Paths whose files no longer exist are dropped on load, and they disappear
                    // from the file at the next save.
                    if (File.Exists(s))
                    {
                        RecentProjectsCollection.Add(s);
                    }
                }
            }
        }

        private static void SaveToFile()
        {
            Logger.DebugFormat("Saving list of recent projects to '{0}'", RecentProjectsFileName);
            // A StreamWriter opened with just a path overwrites the file, so the file always holds
            // the current list in its order.
            using var writer = new StreamWriter(RecentProjectsFileName);
            foreach (string s in RecentProjectsCollection)
            {
                writer.WriteLine(s);
            }

            writer.Flush();
        }
    }
}
