/*
 * Copies a file to a target path. If the target exists, a modal replace dialog asks the user
 * first; otherwise any missing target folders are created. The dialog is owned by the main window,
 * so this must run on the UI thread.
 */
using System;
using System.IO;
using System.Windows;
using Brimeto.Rw.Wpf.Core.Windows.ConfirmFileReplace;

namespace Brimeto.Rw.Wpf.Core.Utils
{
    public static class FileCopy
    {
        // returns: true if copies (or should copy but does not overwrite existing); false if cancelled
        public static bool CopyOrReplace(string srcFullPath, string targetFullPath)
        {
            var fiTarget = new FileInfo(targetFullPath);
            if (fiTarget.Exists)
            {
                var dlg = new ConfirmFileReplaceDialog(Application.Current.MainWindow, fiTarget.Name, false);
                dlg.ShowDialog();

                switch (dlg.ReplaceFileMode)
                {
                    case ReplaceFileMode.Yes:
                    case ReplaceFileMode.YesToAll:
                        // The existing target is deleted first because File.Copy without an
                        // overwrite flag fails on an existing file. Here YesToAll acts the same as
                        // a single Yes.
                        fiTarget.Delete();
                        fiTarget.Refresh();
                        break;

                    // No skips this file but still returns true, so a caller copying several files
                    // carries on with the rest.
                    case ReplaceFileMode.No:
                        return true;

                    case ReplaceFileMode.Cancel:
                        return false;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                var targetDi = fiTarget.Directory;
                if (targetDi != null && !targetDi.Exists)
                {
                    Directory.CreateDirectory(targetDi.FullName);
                    targetDi.Refresh();
                }
            }

            File.Copy(srcFullPath, targetFullPath);
            return true;
        }
    }
}
