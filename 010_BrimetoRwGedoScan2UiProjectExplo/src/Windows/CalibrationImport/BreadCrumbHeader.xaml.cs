/*
 * Header for a wizard tab that shows a bold step number followed by the step text. Both values are
 * dependency properties, so the XAML can set them and the control's element-name bindings follow
 * changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport;

/// <summary>
/// Interaction logic for BreadCrumbHeader.xaml
/// </summary>
public partial class BreadCrumbHeader : UserControl
{
    public BreadCrumbHeader()
    {
        InitializeComponent();
    }

    public int Number
    {
        get => (int)GetValue(NumberProperty);
        set => SetValue(NumberProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Registered with default metadata, so Number shows 0 and Text is empty until they are set.
    /// </summary>
    public static readonly DependencyProperty NumberProperty =
        DependencyProperty.Register("Number", typeof(int), typeof(BreadCrumbHeader), new PropertyMetadata());

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(BreadCrumbHeader), new PropertyMetadata());
}
