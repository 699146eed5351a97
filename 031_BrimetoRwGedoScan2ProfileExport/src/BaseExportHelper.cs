/*
 * Decides whether an export may write a file, and shows a replace-confirmation dialog owned by the
 * main window when the file already exists. The ReplaceFileMode property carries the user's choice
 * from one call to the next. If one helper instance is reused for a batch of files, a single
 * AlwaysReplace answer makes every later call return true without asking again.
 */
using Brimeto.Rw.Wpf.Core.Windows.ConfirmFileReplace;

namespace Brimeto.Rw.GedoScan2.Profile.Export;

using System.IO;
using System.Windows;
using log4net;

/// <summary>
/// helper for exports, allows to check if a file exists and ask the user if that file should be overwritten
/// </summary>
public class BaseExportHelper
{
    private static readonly ILog Logger = LogManager.GetLogger(nameof(BaseExportHelper));

    /// <summary>
    /// Starts at the enum's default value. Within this class only CheckFileExistsAndConfirmReplace
    /// changes it, and only to AlwaysReplace.
    /// </summary>
    public ReplaceFileMode ReplaceFileMode { get; set; }

    /// <summary>
    /// Checks if a file exists and asks the user to confirm replacement of an existing file. The internal state of the
    /// object is changed according to the user decision.
    /// 
    /// The method returns false if the user decided to never replace an existing file or if the user clicked cancel on the
    /// confirmation dialog. Only use this method if the operation you want to perform on the given file is safe to abort
    /// by the user.
    /// 
    /// The method returns true if the file does not exist yet, if the user decided to always replace an existing file or if
    /// the user decided to replace this file only once.
    /// </summary>
    /// <param name="filename">the file to check</param>
    /// <returns>True, if the file doesn't exist, if the confirm file replace mode is AlwaysReplace or if the user decides to replace this one file. False, if the user decides to
    /// change the confirm file replace mode to NeverReplace or by user abort request</returns>
    public bool CheckFileExistsAndConfirmReplace(string filename)
    {
        if (!File.Exists(filename) || ReplaceFileMode == ReplaceFileMode.AlwaysReplace)
            return true;

        var dialog = new ConfirmFileReplaceDialog(Application.Current.MainWindow, filename, true);
        var result = dialog.ShowDialog();

        // A null result (dialog closed) and a false result (cancel) both count as an abort.
        if (!result.GetValueOrDefault())
        {
            Logger.Info("User aborted (file exists, do not replace)");
            return false;
        }

        if (dialog.ReplaceFileMode == ReplaceFileMode.AlwaysReplace)
        {
            ReplaceFileMode = ReplaceFileMode.AlwaysReplace;
            return true;
        }
        
        // Any other mode chosen in the dialog yields false without being stored, so the next
        // existing file shows the dialog again.
        return dialog.ReplaceFileMode == ReplaceFileMode.ReplaceOnceAndAsk;
    }
}
