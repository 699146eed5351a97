/*
 * Modal prompt with a title, message and check box. Clicking Yes records the box's state and
 * closes the dialog with a true result.
 */
using System.Windows;

namespace Brimeto.Rw.Wpf.Core.Windows.CheckBoxDialog;

public partial class CheckBoxDialog
{
    /// <summary>
    /// Stays null unless Yes was clicked.
    /// </summary>
    public bool? IsCheckBoxChecked { get; private set; }

    public CheckBoxDialog(string header, string message, string checkBoxContent)
    {
        InitializeComponent();
        Title = header;
        lblMessage.Content = message;
        checkBox.Content = checkBoxContent;
    }

    private void YesClick(object sender, RoutedEventArgs e)
    {
        IsCheckBoxChecked = checkBox.IsChecked;
        DialogResult = true;
    }
}
