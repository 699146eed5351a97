/*
 * Turns a folder the user picked into a base folder and a project name by checking the folder, its
 * parent and its grandparent, in that order, for subfolders that hold a ScanAnalysis or 5_Profiles
 * directory. It then stores the resolved base folder under FolderPC in the registry.
 */
using SiReferences;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValraVan
{
    public class FunctionsAll
    {

        /// <summary>
        /// Example: for C:\Data\ProjA\Scan1, where only C:\Data has project subfolders, the first
        /// two checks fail and the third gives baseFolder C:\Data and projectName ProjA. If no
        /// level matches, baseFolder stays the chosen folder and projectName stays empty. scanName
        /// is always returned empty.
        /// </summary>
        public static void AnalyseFolderSelection( string folder
                                                 , ref string baseFolder
                                                 , ref string projectName
                                                 , ref string scanName
                                                 , SiRegistry registry
                                                 , ref string errmsg)
        {
            errmsg = "";
            baseFolder = folder;
            projectName = "";
            scanName = "";

            // select scan -> now set base folder and project
            if (FolderContainsProjects(folder, ref errmsg).Count == 0)
            {
                // On a drive root GetDirectoryName returns null; the lookup then throws inside
                // FolderContainsProjects and yields an empty list, so the search goes on without
                // crashing.
                string bf = Path.GetDirectoryName(folder);
                // errmsg is not cleared between the calls, so after a failed lookup the message
                // stays even when a later level matches.
                if (FolderContainsProjects(bf, ref errmsg).Count > 0)
                {
                    baseFolder = bf;
                    projectName = Path.GetFileName(folder);
                }
                else
                {
                    string bf2 = Path.GetDirectoryName(bf);
                    if (FolderContainsProjects(bf2, ref errmsg).Count > 0)
                    {
                        baseFolder = bf2;
                        projectName = Path.GetFileName(bf);
                    }
                }
            }

            //: Write basefolder to registry
            registry.WriteKeyString("FolderPC", baseFolder);
        }


        // Lists the subfolders (project folders) of folder that contain "ScanAnalysis" or "5_Profiles"
        public static List<string> FolderContainsProjects(string folder, ref string errmsg)
        {
            // Returns folder names only, not full paths; only a non-empty result matters to
            // AnalyseFolderSelection.
            List<string> subFolder = new List<string>();

            try
            {
                string[] folders = Directory.GetDirectories(folder);
                // check project-folders inside folder, whether they contain the subfolder "ScanAnalysis" or "5_Profiles"
                foreach (string subFolderName in folders)
                {
                    string[] allSubFolderFiles;
                    try
                    {
                        allSubFolderFiles = Directory.GetDirectories(subFolderName);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        continue;
                    }
                    catch (IOException)
                    {
                        continue;
                    }
                    foreach (string projectSubFolder in allSubFolderFiles)
                    {
                        string fn = Path.GetFileName(projectSubFolder);
                        if (fn.Equals("ScanAnalysis", StringComparison.OrdinalIgnoreCase)
                         || fn.Equals("5_Profiles", StringComparison.OrdinalIgnoreCase))
                        {
                            // Names match without regard to case, and a project holding both
                            // subfolders is added twice.
                            subFolder.Add(Path.GetFileName(subFolderName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to list folder itself, such as a missing or unreadable folder, ends the
                // scan (an unreadable subfolder is skipped); names found so far are still returned,
                // and errmsg carries the (FunAll-1) tag.
                errmsg = ex.Message + "(FunAll-1)";
            }
            return subFolder;
        }


    }
}
