/*
 * Opens the plugins dialog modally, owned by the main window. The call blocks until the user
 * closes it.
 */
using System.Windows;
using Brimeto.Rw.GedoScan2.App.Commands;
using Brimeto.Rw.GedoScan2.App.Windows;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public class PluginsCommand : CommandBase
    {
        #region Overrides of CommandBase

        protected override void DoExecute(object parameter)
        {
            var dlg = new PluginsDialog() { Owner = Application.Current.MainWindow };
            dlg.ShowDialog();
        }

        #endregion
    }
}
