/*
 * Wraps the platform save-file and folder dialogs so every export starts in the project's export
 * folder and remembers where the user last saved. Each public entry point opens in the folder from
 * GetDefaultExportFolder and shows a dialog. On success it writes the chosen directory back to
 * GedoScan2Project.Current.ExportCurrentDirectory, which the next call reads. One path also
 * requires the chosen file name, without extension, to have an exact length, and keeps warning and
 * reopening the dialog until it does or the user cancels. Each method returns false when the user
 * cancels.
 */
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.FileFormats;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows {
    public static class ExportDialog {
        /// <summary>
        /// Same as the overload below, with no suggested file name.
        /// </summary>
        public static bool ExportFile(string filter, out string filename, Window owner = null, string title = null) {
            return ExportFile(filter, null, out filename, owner, title);
        }

        /// <summary>
        /// The folder remembered from the last export wins; the project's configured export
        /// directory is only the fallback while nothing has been remembered yet.
        /// </summary>
        public static string GetDefaultExportFolder() {
            return GedoScan2Project.Current.ExportCurrentDirectory ?? GedoScan2Project.Current.ExportDirectory;
        }

        public static bool ExportFile(string filter, string suggestedFilename, out string filename,
            Window owner = null, string title = null) {
            string initialDirectory = GetDefaultExportFolder();
            if (!Dialogs.SaveFile(filter, suggestedFilename, initialDirectory, out filename, owner, title)) {
                return false;
            }

            // Remembering the folder is what makes the next export dialog reopen here; an empty
            // directory from a bare file name is skipped so the remembered folder is kept.
            string exportDirectory = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(exportDirectory)) {
                GedoScan2Project.Current.ExportCurrentDirectory = exportDirectory;
            }
            return true;
        }

        /// <summary>
        /// selectedFormat is the index of the chosen entry within formats, so callers must read it
        /// back against the same array.
        /// </summary>
        public static bool ExportFile(IFileFormat[] formats, out int selectedFormat,
            string suggestedFileName, out string filename, Window owner = null, string title = null) {
            string initialDirectory = GedoScan2Project.Current.ExportCurrentDirectory ??
                                      GedoScan2Project.Current.ExportDirectory;
            if (!Dialogs.SaveFile(formats, out selectedFormat, initialDirectory, suggestedFileName, out filename,
                owner, title)) {
                return false;
            }

            string exportDirectory = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(exportDirectory)) {
                GedoScan2Project.Current.ExportCurrentDirectory = exportDirectory;
            }
            return true;
        }

        /// <summary>
        /// folderPath enters the picker as its starting folder and comes back as the user's choice;
        /// an empty choice still returns true but leaves the remembered folder unchanged.
        /// </summary>
        public static bool SetExportFolder(out string folderPath) {
            folderPath = GetDefaultExportFolder();

            bool result = Dialogs.OpenFolder(ref folderPath);

            if (!result) {
                return false;
            }

            if (!string.IsNullOrEmpty(folderPath)) {
                GedoScan2Project.Current.ExportCurrentDirectory = folderPath;
            }
            return true;
        }

        public static bool ExportFileWithExactLength(string filter, string suggestedFilename, out string filename,
            int fileNameLength, string fileNameLengthErrorMessage, string fileNameLengthErrorTitle, Window owner = null,
            string title = null) {
            string initialDirectory = GetDefaultExportFolder();
            if (!SaveFileWithExactLength(filter, suggestedFilename, initialDirectory, out filename, fileNameLength, fileNameLengthErrorMessage, fileNameLengthErrorTitle,
                owner, title)) {
                return false;
            }

            string exportDirectory = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(exportDirectory)) {
                GedoScan2Project.Current.ExportCurrentDirectory = exportDirectory;
            }
            return true;
        }

        private static bool SaveFileWithExactLength(string filter, string suggestedFileName,
          string initialDirectory, out string filename, int fileNameLength, string fileNameLengthErrorMessage,
          string fileNameLengthErrorTitle, Window owner = null, string title = null, bool overwritePrompt = true) {

            Dialogs.ValidateFilter(filter);

            SaveFileDialog dialog = new SaveFileDialog {
                Filter = filter,
                FileName = suggestedFileName ?? string.Empty,
                AddExtension = true,
                CheckFileExists = false,
                OverwritePrompt = overwritePrompt
            };
            // A remembered folder that no longer exists is ignored, and the dialog opens at its
            // own default.
            if (initialDirectory != null && Directory.Exists(initialDirectory)) {
                dialog.InitialDirectory = initialDirectory;
            }
            if (title != null) {
                dialog.Title = title;
            }

            // ShowDialog returns a nullable bool; null is treated like Cancel.
            if (!(dialog.ShowDialog(owner ?? Dialogs.GetApplicationWindow()) ?? false)) {
                filename = null;
                return false;
            }

            // Only the name without extension is measured: with fileNameLength 8, AB123456.las
            // passes, but AB12.las fails, shows the warning and reopens the dialog with the
            // original suggestion. Each retry is a nested call, so this repeats until a valid name
            // is given or Cancel is pressed, and a cancel at any depth cancels the whole call.
            if (Path.GetFileNameWithoutExtension(dialog.FileName).Length != fileNameLength) {
                Dialogs.Show(fileNameLengthErrorMessage, fileNameLengthErrorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                if (!SaveFileWithExactLength(filter, suggestedFileName, initialDirectory, out filename, fileNameLength, fileNameLengthErrorMessage, fileNameLengthErrorTitle, 
                    owner, title, overwritePrompt)) {
                    filename = null;
                    return false;
                } else {
                    // The valid name from the nested call replaces the rejected one, so it is what
                    // gets returned.
                    dialog.FileName = filename;
                }
            }

            filename = dialog.FileName;
            return true;
        }
    }
}
