/*
 * Joins path fragments left to right, and copies a file after making sure the destination folder
 * exists.
 */
using System;
using System.IO;

namespace Brimeto.Rw.IO.Misc
{
    /// <summary>
    /// Helper class for often used functions like copying files
    /// </summary>
    public class Filesystem
    {
        /// <summary>
        /// CombinePaths 
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string CombinePaths(params string[] list)
        {
            // Starting from an empty path lets Path.Combine return the first fragment unchanged;
            // an empty list returns an empty string.
            string curPath = "";
            int iLen = list.Length;

            // Concatenate paths
            for (int i = 0; i < iLen; i++)
            {
                curPath = CombinePath(curPath, list[i]);
            }
            return curPath;
        }

        // prevent missing DirectorySeparatorChar
        private static string CombinePath(string firstPath, string secondPath)
        {
            // If firstPath already ends with a backslash, the parts are joined as plain text.
            // Otherwise Path.Combine inserts the separator, and a rooted secondPath replaces
            // firstPath.
            string retString = "";
            // Trailing backslash ?
            if (firstPath.EndsWith("\\"))
            {
                // take combine path as string
                retString = firstPath + secondPath;
            }
            else
            {
                // use the build-in routine
                retString = Path.Combine(firstPath, secondPath);
            }
            return retString;
        }

        /// <summary>
        /// Does nothing, without error, when source is empty or the file is missing. Otherwise it
        /// creates any missing destination folder before File.Copy runs, which still fails on an
        /// existing target when overwrite is false.
        /// </summary>
        public static void Copy(string source, string destination, bool overwrite) 
        {
            //Check if File Exists at Source Location
            if (!string.IsNullOrEmpty(source)  && File.Exists(source))
            {
                string  DirName = Path.GetDirectoryName(destination); 
                //Check if Destination Folder is Exists; If Not, Create Destination Folder
                if (!string.IsNullOrEmpty(DirName) && !Directory.Exists( DirName))
                    Directory.CreateDirectory( DirName);

                File.Copy(source, destination, overwrite);
            }            
        }
        /// <summary>
        /// Always overwrites an existing destination.
        /// </summary>
        public static void Copy(string source, string destination)
        {
            Copy(source, destination, true);
        }


    }
}
