/*
 * Opens the view or general settings dialog, chosen by the string parameter, as a modal window
 * owned by the main window.
 */
using System;
using System.Windows;
using Brimeto.Rw.GedoScan2.App.Windows;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.App.Commands;

public class ShowSettingsCommand : CommandBase
{
    /// <inheritdoc />
    public override bool CanExecute(object parameter)
    {
        return true;
    }

    /// <inheritdoc />
    protected override void DoExecute(object parameter)
    {
        Window window;

        // A null or unknown string falls to default and throws; a parameter that is not a string
        // fails the cast before that.
        switch ((string) parameter)
        {
            case "view":
                window = new ViewSettingsDialog();
                break;
            case "general":
                window = new GeneralSettingsDialog();
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(parameter),
                    "unknown settings window type: " + parameter);
        }

        window.Owner = Application.Current.MainWindow;
        window.ShowDialog();
    }
}
