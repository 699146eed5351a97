/*
 * Shows a modal busy window owned by the main window and strips the Close command from its system
 * menu, so the title bar cannot dismiss it and only code calling Close ends it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection
{
    /// <summary>
    /// Interaction logic for OverheadLineBusyDialog.xaml
    /// </summary>
    public partial class OverheadLineBusyDialog
    {
        /// <summary>
        /// The native window handle exists only from source initialization onward, so the menu
        /// cannot be edited in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var hWnd = new WindowInteropHelper(this).Handle;
            var hMenu = GetSystemMenu(hWnd, false);
            RemoveMenu(hMenu, SC_CLOSE, MF_BYCOMMAND);
        }

        public OverheadLineBusyDialog()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        const uint SC_CLOSE = 0xF060;
        const uint MF_BYCOMMAND = 0x00000000;

        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        static extern uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);
    }
}
