/*
 * Dialog around ColorPickerView: starts with the given colour and, after OK, gives the picked one
 * in Color.
 */
using System.Windows;
using System.Windows.Media;

namespace Brimeto.Rw.Wpf.Core.Windows.ColorPicker;

public partial class ColorPickerDialog : Window
{
    public ColorPickerDialog(Color color)
    {
        InitializeComponent();
        Picker.Color = color;
    }

    public Color Color => Picker.Color;

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
