/*
 * View model for the export question dialog that wraps two commands passed in by its creator, an
 * export-to-CSV command and a save command, as commands that close the dialog after running. Each
 * wrapper is enabled only when AppArmor.Check(202U) returns true and the wrapped command can
 * execute. On execute it runs the wrapped command with a null parameter and then closes the Window
 * passed as its own parameter.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.ToolDialogs;

public class ExportQuestionViewModel : ViewModelBase
{
    private readonly CommandBase _toCsv;
    private readonly CommandBase _save;
    private CommandBase _exportAndCloseCommand;
    private CommandBase _saveAndCloseCommand;

    public ExportQuestionViewModel(CommandBase toCsv, CommandBase save)
    {
        this._toCsv = toCsv;
        this._save = save;
    }

    public CommandBase ExportAndClose => this._exportAndCloseCommand ??
                                         (this._exportAndCloseCommand =
                                             new DelegateCommand(this.ExportAndCloseExecute,
                                                 this.ExportAndCloseCanExecute, "ExportAndClose"));

    private bool ExportAndCloseCanExecute(object parameter) =>
        AppArmor.Check(202U) && this._toCsv.CanExecute(null);

    /// <summary>
    /// If the parameter is not a Window, the wrapped command still runs and nothing is closed.
    /// </summary>
    private void ExportAndCloseExecute(object parameter)
    {
        this._toCsv.Execute(null);
        (parameter as Window)?.Close();
    }

    public CommandBase SaveAndClose => this._saveAndCloseCommand ??
                                       (this._saveAndCloseCommand = new DelegateCommand(this.SaveAndCloseExecute,
                                           this.SaveAndCloseCanExecute, "SaveAndClose"));

    private bool SaveAndCloseCanExecute(object parameter) => AppArmor.Check(202U) && this._save.CanExecute(null);

    private void SaveAndCloseExecute(object parameter)
    {
        this._save.Execute(null);
        (parameter as Window)?.Close();
    }
}
