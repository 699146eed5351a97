/*
 * Opens template administration as a modal window owned by the main window, gated by the same
 * AppArmor.Check call the template dialog commands use.
 */
using System.Windows;
using Brimeto.Rw.GedoScan2.App.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.App.Commands;

public class ShowTemplateAdministrationCommand : CommandBase
{
    public override bool CanExecute(object parameter)
    {
        return AppArmor.Check(202u);
    }

    protected override void DoExecute(object parameter)
    {
        var window = new TemplateAdministrationView()
        {
            Owner = Application.Current.MainWindow
        };

        window.ShowDialog();
    }
}
