/*
 * A modal window that edits the ortho photo settings on a separate copy. The constructor binds the
 * copy as DataContext and keeps the passed object. The OK command writes the copy back to that
 * object only when the copy has no validation errors, then sets DialogResult to true. Closing any
 * other way leaves the original untouched.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OrthoPhoto.Settings;

/// <summary>
/// Interaction logic for <see cref="OrthoPhotoSettingsDialog.xaml"/>
/// </summary>
public partial class OrthoPhotoSettingsDialog : Window
{
    private readonly OrthoPhotoSettingsViewModel _originalSettings;
    private ICommand? _okCommand;

    public OrthoPhotoSettingsDialog()
    {
        InitializeComponent();
    }

    public OrthoPhotoSettingsDialog(OrthoPhotoSettingsViewModel settings)
    {
        InitializeComponent();
        this.Owner = System.Windows.Application.Current.MainWindow;
        _originalSettings = settings ?? throw new ArgumentNullException(nameof(settings));
        // GetCopyForEditorOnly always copies the singleton, so the passed settings must be the
        // singleton, or SetValuesFromEditorCopy throws when OK is pressed.
        OrthoPhotoSettingsViewModel settingsEditor = settings.GetCopyForEditorOnly();
        this.Settings = settingsEditor;
        this.DataContext = settingsEditor;
    }

    public OrthoPhotoSettingsViewModel Settings { get; }

    public ICommand OkCommand
    {
        get
        {
            // Created on first access and cached, so every binding shares one command instance.
            return _okCommand ??= new DelegateCommand(OkExecute, OkCanExecute, nameof(OkCommand)).ListenOnValidationErrors(this.Settings);
        }
    }

    #region Command implementation

    private bool OkCanExecute(object? obj)
    {
        return !this.Settings.HasErrors;
    }

    private void OkExecute(object? obj)
    {
        // just in case command is handled although can-execute returned false
        if (this.Settings.HasErrors)
        {
            this.DialogResult = false;
            return;
        }

        _originalSettings.SetValuesFromEditorCopy(this.Settings);
        this.DialogResult = true;
    }

    #endregion Command implementation
}
