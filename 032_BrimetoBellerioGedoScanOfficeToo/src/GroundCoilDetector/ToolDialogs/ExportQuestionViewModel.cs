/*
 * Backs a dialog that offers to export to CSV or to save, where each button runs one of two
 * wrapped commands and then closes the dialog. Each command is created once on first access and
 * can run only when its wrapped command can.
 */
using System.Windows;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ToolDialogs;

public class ExportQuestionViewModel : ViewModelBase
{
    private readonly CommandBase _toCsv;
    private readonly CommandBase _save;
    
    private CommandBase _exportAndCloseCommand;
    private CommandBase _saveAndCloseCommand;
    
    public ExportQuestionViewModel(CommandBase toCsv, CommandBase save)
    {
        _toCsv = toCsv;
        _save = save;
    }

        
    #region ExportAndClose
    public CommandBase ExportAndClose => _exportAndCloseCommand ??= new DelegateCommand(
        ExportAndCloseExecute, ExportAndCloseCanExecute, "ExportAndClose");
        
    private bool ExportAndCloseCanExecute(object parameter)
    {
        return _toCsv.CanExecute(null);
    }
        
    /// <summary>
    /// The window to close arrives as the command parameter; with any other parameter the export
    /// still runs but the dialog stays open.
    /// </summary>
    private void ExportAndCloseExecute(object? parameter)
    {
        _toCsv.Execute(null);
        if (parameter is Window window)
            window.Close();
    }
    #endregion
        
    #region SaveAndClose
    public CommandBase SaveAndClose => _saveAndCloseCommand ??= new DelegateCommand(
        SaveAndCloseExecute, SaveAndCloseCanExecute, "SaveAndClose");
        
    private bool SaveAndCloseCanExecute(object parameter)
    {
        return _save.CanExecute(null);
    }
        
    private void SaveAndCloseExecute(object? parameter)
    {
        // Save runs before the close, so a save that throws leaves the dialog open.
        _save.Execute(null);
        if (parameter is Window window)
            window.Close();
    }
    #endregion
}
