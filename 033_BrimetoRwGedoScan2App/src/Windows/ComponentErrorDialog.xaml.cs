/*
 * Shows a modal dialog with the OpenGL vendor, renderer, version and error, together with an SDE
 * initialization message. The static ShowDialog builds it through the private constructor, owned
 * by the main window, and blocks until it closes. The window uses itself as DataContext, so the
 * XAML binds to its properties directly. The parameterless constructor leaves every property null.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.App.Windows
{
    public partial class ComponentErrorDialog
    {
        public static void ShowDialog(string vendor, string renderer, string version, string openGlError, string sdeExceptionMessage)
        {
            var dlg = new ComponentErrorDialog(vendor, renderer, version, openGlError, sdeExceptionMessage);
            dlg.ShowDialog();
        }

        /// <summary>CTOR for Designer only, use the static Show method instead.</summary>
        [Obsolete("CTOR for Designer only, use the static Show method instead.")]
        public ComponentErrorDialog()
        {
            InitializeComponent();
            DataContext = this;
        }

        private ComponentErrorDialog(string vendor, string renderer, string version, string openGlError, string sdeExceptionMessage)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            
            OpenGlVendor = vendor;
            OpenGlRenderer = renderer;
            OpenGlVersion = version;
            OpenGlError = openGlError;
            SdeInitializeResult = sdeExceptionMessage;
            DataContext = this;
        }

        public string OpenGlVendor { get; }

        public string OpenGlRenderer { get; }

        public string OpenGlVersion { get; }

        public string OpenGlError { get; private set; }

        public string SdeInitializeResult { get; private set; }
    }
}
