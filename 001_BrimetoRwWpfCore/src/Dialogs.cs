/*
 * Wraps WPF message boxes and the Win32 open, save and folder dialogs so that each has an owner
 * window: the caller's owner if given, otherwise the window found by GetApplicationWindow. The
 * file dialogs share the same steps: check the filter string, apply an initial directory only when
 * it exists, show the dialog, and on cancel return false with null outputs. A save dialog can
 * re-open itself to enforce a name length. The format-based overload reports the chosen format as
 * a zero-based index.
 */
using System.IO;
using System.Windows;
using Brimeto.Rw.Wpf.Core.FileFormats;
using Path = System.IO.Path;

namespace Brimeto.Rw.Wpf.Core;

public static class Dialogs
{
    public static void Show(string message, string title, Window? owner = null)
    {
        Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information, owner);
    }
    
    public static void Show(string message, string title, MessageBoxImage icon, Window? owner = null)
    {
        Show(message, title, MessageBoxButton.OK, icon, owner);
    }
    
    public static MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxImage icon, Window? owner = null)
    {
        // With no owner and no window found, the box is shown without an owner rather than
        // failing.
        var ownerWindow = owner ?? GetApplicationWindow();
        
        // Apparently Current Application Window does not exist
        if (ownerWindow is null)
            return MessageBox.Show(message, title, buttons, icon);

        return MessageBox.Show(ownerWindow, message, title, buttons, icon);
    }

    public static bool OpenFile(string filter, out string? filename, string? initialDirectory = null,
        Window? owner = null, string? title = null)
    {
        ValidateFilter(filter);

        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = filter,
            CheckFileExists = true,
            CheckPathExists = true
        };

        if (initialDirectory is not null && Directory.Exists(initialDirectory))
            dialog.InitialDirectory = initialDirectory;

        if (title is not null)
            dialog.Title = title;

        // ShowDialog returns a nullable bool, so only an explicit true counts as acceptance; false
        // and null both take the cancel path.
        if (dialog.ShowDialog(owner ?? GetApplicationWindow()) != true)
        {
            filename = null;
            return false;
        }

        filename = dialog.FileName;
        return true;
    }

    /// <summary>
    /// Opens in the folder of <paramref name="path"/> and, after OK, writes the chosen file into it;
    /// cancelling leaves it as it was.
    /// </summary>
    public static bool OpenFile(string filter, ref string? path, Window? owner = null, string? title = null)
    {
        string? initialDirectory = string.IsNullOrEmpty(path) ? null
            : Directory.Exists(path) ? path : Path.GetDirectoryName(path);
        if (!OpenFile(filter, out string? filename, initialDirectory, owner, title))
            return false;

        path = filename;
        return true;
    }

    public static bool OpenFiles(string filter, out string[]? fileNames, string? initialDirectory = null,
        Window? owner = null, string? title = null)
    {
        ValidateFilter(filter);

        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = filter,
            CheckFileExists = true,
            CheckPathExists = true,
            Multiselect = true
        };

        if (initialDirectory is not null && Directory.Exists(initialDirectory))
            dialog.InitialDirectory = initialDirectory;

        if (title is not null)
            dialog.Title = title;

        if (dialog.ShowDialog(owner ?? GetApplicationWindow()) != true)
        {
            fileNames = null;
            return false;
        }

        fileNames = dialog.FileNames;
        // Success needs at least one selected name, not just an accepted dialog.
        return fileNames != null && fileNames.Length > 0;
    }

    public static bool OpenFolder(ref string path, Window? owner = null, string? title = null,
        string? fallbackInitialDirectory = null)
    {
        // The fallback becomes the user's Documents folder when it is empty or does not exist on
        // disk.
        if (string.IsNullOrEmpty(fallbackInitialDirectory) || !Directory.Exists(fallbackInitialDirectory))
            fallbackInitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        // A blank path takes the fallback, an existing file is replaced by its folder, and a path
        // that is neither a file nor a folder also takes the fallback.
        if (string.IsNullOrWhiteSpace(path))
            path = fallbackInitialDirectory;
        else if (File.Exists(path))
            path = new FileInfo(path).DirectoryName;
        else if (!Directory.Exists(path))
            path = fallbackInitialDirectory;

        var dialog = new Microsoft.Win32.OpenFolderDialog
        {
            InitialDirectory = path
        };

        if (title is not null)
            dialog.Title = title;

        if (dialog.ShowDialog(owner ?? GetApplicationWindow()) != true)
        {
            // Cancelling sets the caller's variable to null through the ref parameter, so the
            // normalized start folder is not kept.
            path = null;
            return false;
        }

        path = dialog.FolderName;

        return !string.IsNullOrWhiteSpace(path);
    }

    public static bool SaveFile(string filter, string initialDirectory, out string? filename, Window? owner = null,
        string? title = null)
    {
        // Passes -1 as the length limit, which switches the length check off.
        return SaveFile(filter, string.Empty, initialDirectory, out filename, owner, title,
            true, -1, "", "Filename to long");
    }

    public static bool SaveFile(string filter, string suggestedFileName, string initialDirectory,
        out string? filename, Window? owner = null, string? title = null,
        bool overwritePrompt = true, int maxFileNameLength = -1,
        string maxFileNameLengthErrorMessage = "", string maxFileNameLengthErrorTitle = "Filename to long")
    {
        ValidateFilter(filter);

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = filter,
            FileName = suggestedFileName ?? string.Empty,
            AddExtension = true,
            CheckFileExists = false,
            OverwritePrompt = overwritePrompt
        };

        if (initialDirectory is not null && Directory.Exists(initialDirectory))
            dialog.InitialDirectory = initialDirectory;

        if (title is not null)
            dialog.Title = title;

        if (dialog.ShowDialog(owner ?? GetApplicationWindow()) != true)
        {
            filename = null;
            return false;
        }

        // If a max file name constraint was given, we test it and - if
        // it's violated - inform the user with a message and quit this function
        if (maxFileNameLength > 0
            && Path.GetFileNameWithoutExtension(dialog.FileName).Length > maxFileNameLength)
        {
            // Only the name without extension is measured. With a limit of 8, trackdata01.csv has
            // 11 characters and triggers the warning. Without a given message the text is built
            // from the limit: "The filename can only have 8 characters."
            if (string.IsNullOrEmpty(maxFileNameLengthErrorMessage))
            {
                maxFileNameLengthErrorMessage
                    = "The filename can only have " + maxFileNameLength + " characters.";
            }

            // The warning gets no owner argument, so it attaches to the application window.
            Show(maxFileNameLengthErrorMessage, maxFileNameLengthErrorTitle, MessageBoxImage.Warning);

            // as the user will have to agree to the message box and the
            // dialog will then reappear, the recursion can take care of the filename propagation
            if (!SaveFile(filter, suggestedFileName, initialDirectory, out filename, owner,
                    title, overwritePrompt, maxFileNameLength,
                    maxFileNameLengthErrorMessage, maxFileNameLengthErrorTitle))
            {
                filename = null;
                return false;
            }

            // The name from the re-shown dialog replaces the rejected one; a cancel there has
            // already returned false above.
            dialog.FileName = filename;
        }

        filename = dialog.FileName;
        return true;
    }

    public static bool SaveFile(IFileFormat[] formats, out int selectedFormat, string initialDirectory,
        string suggestedFileName, out string? filename, Window? owner = null, string? title = null)
    {
        // Each format adds its own filter part, joined with '|', so the filter order follows the
        // array order; this overload does not call ValidateFilter.
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = string.Join("|", formats.Select(s => s.FileFilter)),
            FileName = suggestedFileName,
            AddExtension = true,
            CheckFileExists = false,
            CheckPathExists = true
        };

        if (initialDirectory is not null && Directory.Exists(initialDirectory))
            dialog.InitialDirectory = initialDirectory;

        if (title is not null)
            dialog.Title = title;

        if (dialog.ShowDialog(owner ?? GetApplicationWindow()) != true)
        {
            filename = null;
            selectedFormat = -1;
            return false;
        }

        filename = dialog.FileName;
        // FilterIndex is one-based, so choosing the second format gives FilterIndex 2 and
        // selectedFormat 1.
        selectedFormat = dialog.FilterIndex - 1;
        return true;
    }

    public static Window? GetApplicationWindow()
    {
        var window = Application.Current.MainWindow;
        if (window is not null)
            return window;

        // Without a main window, the first non-null window in the application's window collection
        // is used.
        foreach (Window w in Application.Current.Windows)
            if (w is not null)
                return w;

        return null;
    }

    public static void ValidateFilter(string? filter)
    {
        if (filter is null) 
            return;
        
        var filters = filter.Split('|');
        // A filter must split into description and pattern pairs with no blank parts. 'Text|*.txt'
        // gives two parts and passes, while 'Text|*.txt|All' gives three and throws. A null filter
        // passes unchecked.
        if (filters.Length % 2 != 0 || filters.Any(string.IsNullOrWhiteSpace))
            throw new ArgumentException(filter);
    }
}
