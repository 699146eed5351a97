/*
 * Shows the about dialog modally, owned by the main window, which stays blocked until the dialog
 * closes.
 */
using Brimeto.Rw.GedoScan2.App.Windows.About;
using Brimeto.Rw.Wpf.Core.Commands;
using System.Windows;
namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public class AboutCommand : CommandBase
    {
        protected override void DoExecute(object parameter)
        {
            var dialog = new AboutDialog
            {
                Owner = Application.Current.MainWindow
            };
            dialog.ShowDialog();
        }
    }
}
