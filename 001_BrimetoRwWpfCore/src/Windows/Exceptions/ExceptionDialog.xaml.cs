/*
 * Shows an unexpected exception and offers three ways out: shut the application down, e-mail an
 * error report with the user's description and the attached files, or save those files into a ZIP.
 * The static ShowDialog helpers build the dialog through the private constructors. Those
 * constructors keep only attached files that exist, so the handlers can rely on AttachedFiles
 * being non-null. Dependency properties expose the exception, its type name, the entry assembly
 * name and the published version for binding.
 */
using System.IO;
using System.IO.Compression;
using System.Windows;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;

namespace Brimeto.Rw.Wpf.Core.Windows.Exceptions
{
    public partial class ExceptionDialog
    {
        #region Dependency properties

        public static readonly DependencyProperty ExceptionProperty = DependencyProperty.Register(
            nameof(Exception), typeof(Exception), typeof(ExceptionDialog));

        public Exception Exception
        {
            get => (Exception)GetValue(ExceptionProperty);
            set => SetValue(ExceptionProperty, value);
        }

        public static readonly DependencyProperty ExceptionNameProperty = DependencyProperty.Register(
            nameof(ExceptionName), typeof(string), typeof(ExceptionDialog));

        public string ExceptionName
        {
            get => (string)GetValue(ExceptionNameProperty);
            set => SetValue(ExceptionNameProperty, value);
        }

        public string Email { get; set; }

        public FileInfo[] AttachedFiles { get; set; }

        /// <summary>
        /// The default value is computed once, when the type is initialised, and shared by every
        /// instance; the CLR wrapper is read-only.
        /// </summary>
        public static readonly DependencyProperty EntryAssemblyNameProperty = DependencyProperty.Register(
            nameof(EntryAssemblyName), typeof(string), typeof(ExceptionDialog), new PropertyMetadata(GetEntryAssemblyName()));

        public string EntryAssemblyName => (string)GetValue(EntryAssemblyNameProperty);

        /// <summary>
        /// The version is also fixed once, as registration metadata.
        /// </summary>
        public static readonly DependencyProperty PublishedVersionProperty = DependencyProperty.Register(
            nameof(PublishedVersion), typeof(Version), typeof(ExceptionDialog), new PropertyMetadata(Utilities.GetPublishedVersion()));

        public Version PublishedVersion => (Version)GetValue(PublishedVersionProperty);

        #endregion

        #region Constructors

        public ExceptionDialog()
        {
            InitializeComponent();

            var mainWindow = Application.Current.MainWindow;
            // A window cannot own itself, so the owner is set only when another main window
            // exists.
            if (mainWindow != null && !mainWindow.Equals(this))
            {
                Owner = mainWindow;
            }
        }

        private ExceptionDialog(Exception e, string email, params string[] attachedFiles) : this()
        {
            // A null exception is rejected before any property is set.
            Exception = e ?? throw new ArgumentNullException(nameof(e));
            ExceptionName = e.GetType().Name;
            Email = email;
            // A null array becomes empty; null paths and missing files are dropped. For ("a.log",
            // null, "gone.log") where only a.log exists, one FileInfo remains.
            AttachedFiles = attachedFiles == null ? Array.Empty<FileInfo>() : attachedFiles.Where(w => w != null).Select(s => new FileInfo(s)).Where(w => w.Exists).ToArray();
        }

        private ExceptionDialog(Exception e, string email, IEnumerable<FileInfo> attachedFiles) : this()
        {
            Exception = e ?? throw new ArgumentNullException(nameof(e));
            ExceptionName = e.GetType().Name;
            Email = email;
            AttachedFiles = attachedFiles == null ? Array.Empty<FileInfo>() : attachedFiles.Where(w => w != null && w.Exists).ToArray();
        }

        #endregion

        #region Event handlers

        private void Exit_OnClick(object sender, RoutedEventArgs e)
        {
            // Shutdown with exit code -1 is requested first; closing the dialog is queued on the
            // dispatcher instead of done inside the handler.
            Application.Current.Shutdown(-1);
            Dispatcher.BeginInvoke(new Action(() => { DialogResult = true; }));
        }

        private void ReportError_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks for a multi-line description; if the user cancels, the handler returns and
                // the dialog stays open.
                var textInputDialog = new TextInputDialog.TextInputDialog(this, "ExceptionDialog/ProvideDetailsTitle", "ExceptionDialog/ProvideDetailsMessage", new TextInputValidator()) { TextBoxAcceptsReturn = true };
                if (textInputDialog.ShowDialog() != true) return;

                var content = textInputDialog.Text.Trim();
                // Gives a subject such as "[ErrorReport] App (v1.2.3)".
                var subject = $"[ErrorReport] {GetEntryAssemblyName()} (v{Utilities.GetPublishedVersion()})";
                // The body holds the prompt message and a colon, the user's text, blank lines, an
                // 80-dash rule, then the exception's full ToString text.
                var body = $"{textInputDialog.Message}:\n{content}\n\n\n{new string('-', 80)}\n{Exception}";

                // The overload with attachments is used only when there are files to attach.
                if (AttachedFiles == null || AttachedFiles.Length == 0)
                {
                    Utilities.SendMail(Email, subject, body);
                }
                else
                {
                    Utilities.SendMail(Email, subject, body, AttachedFiles);
                }

                // The dialog closes only after SendMail returns without throwing.
                Dispatcher.BeginInvoke(new Action(() => { DialogResult = true; }));
            }
            catch
            {
                // Any failure while asking or sending shows this message and leaves the dialog
                // open.
                Dialogs.Show("Cannot send e-mail.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void SaveLogFiles_OnClick(object sender, RoutedEventArgs e)
        {
            // The default name looks like "App v1.2.3 logs.zip", and the save dialog starts in the
            // Desktop folder; cancelling does nothing.
            var name = $"{EntryAssemblyName} v{Utilities.GetPublishedVersion()} logs.zip";
            
            var destination = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (!Dialogs.SaveFile("ZIP file|*.zip", name, destination, out var fileName)) return;

            try
            {
                var files = AttachedFiles;
                // File.Create overwrites an existing file at the chosen path.
                await using var zipStream = File.Create(fileName);
                using (var zip = new ZipArchive(zipStream, ZipArchiveMode.Create))
                {
                    foreach (var file in files)
                    {
                        var entry = zip.CreateEntry(file.Name, CompressionLevel.Optimal);
                        // Each entry is named by the bare file name and keeps the file's last write
                        // time.
                        entry.LastWriteTime = file.LastWriteTime;

                        // FileShare.ReadWrite lets a file be read while another process still has it
                        // open for writing.
                        await using var source = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        await using var entryStream = entry.Open();
                        await source.CopyToAsync(entryStream);
                    }

                    // The folder holding the ZIP is opened in the shell; a failure to open it is
                    // ignored.
                    var path = Path.GetDirectoryName(fileName);
                    if (path != null)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true, Verb = "open" });
                        }
                        catch 
                        { }
                    }

                    await Dispatcher.BeginInvoke(new Action(() => { DialogResult = true; }));
                }
            }
            catch
            {
                // Any failure while writing the ZIP shows this message and leaves the dialog open.
                Dialogs.Show("Cannot save log files.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Wraps one path in the params array, so a missing or null file simply gives no
        /// attachment.
        /// </summary>
        public static void ShowDialog(Exception e, string email, string attachmentFilename)
        {
            var dialog = new ExceptionDialog(e, email, attachmentFilename);
            dialog.ShowDialog();
        }

        public static void ShowDialog(Exception e, string email, IEnumerable<FileInfo> attachedFiles)
        {
            var dialog = new ExceptionDialog(e, email, attachedFiles);
            dialog.ShowDialog();
        }

        private static string GetEntryAssemblyName()
        {
            try
            {
                // Returns null when there is no managed entry assembly, and any exception also
                // becomes null.
                return System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
