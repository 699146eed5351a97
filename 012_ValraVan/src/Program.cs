/*
 * The entry point refuses a 32-bit process, then runs Form1 with visual styles. Any exception that
 * escapes the message loop is shown in a message box.
 */
namespace ValraVan
{
    using System;
    using System.Windows.Forms;

    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // This check is thrown before the try block, so the handler below never catches it.
            if (IntPtr.Size != 8)
                throw new NotSupportedException("Only 64 bit supported");

            try
            {
                Application.EnableVisualStyles();
                // This has to run before any window is created.
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "(Program-0)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
