using System;
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ColorPicker;

public partial class CloudColorPickerDialog : Window
{
	public static readonly DependencyProperty CanUseDynamicCollisionColorProperty = DependencyProperty.Register("CanUseDynamicCollisionColor", typeof(bool), typeof(CloudColorPickerDialog), new PropertyMetadata(false));

	public static readonly DependencyProperty UseDynamicCollisionColorProperty = DependencyProperty.Register("UseDynamicCollisionColor", typeof(bool), typeof(CloudColorPickerDialog), new PropertyMetadata(UseDynamicCollisionColorChanged));

	public static readonly DependencyProperty ColorPickerVisibilityProperty = DependencyProperty.Register("ColorPickerVisibility", typeof(Visibility), typeof(CloudColorPickerDialog), new PropertyMetadata());

	[Obsolete("Designer only")]
	public CloudColorPickerDialog()
	{
		InitializeComponent();
	}

	public CloudColorPickerDialog(Window owner, System.Windows.Media.Color color, bool useDynamicCollisionColor, bool canUseDynamicColorPalette)
	{
		InitializeComponent();
		base.Owner = owner;
		Picker.Color = color;
		CanUseDynamicCollisionColor = canUseDynamicColorPalette;
		UseDynamicCollisionColor = canUseDynamicColorPalette && useDynamicCollisionColor;
	}

	public System.Windows.Media.Color? SelectedColor => Picker.Color;

	public bool CanUseDynamicCollisionColor
	{
		get
		{
			return (bool)GetValue(CanUseDynamicCollisionColorProperty);
		}
		set
		{
			SetValue(CanUseDynamicCollisionColorProperty, value);
		}
	}

	public bool UseDynamicCollisionColor
	{
		get
		{
			return (bool)GetValue(UseDynamicCollisionColorProperty);
		}
		set
		{
			SetValue(UseDynamicCollisionColorProperty, value);
		}
	}

	public Visibility ColorPickerVisibility
	{
		get
		{
			return (Visibility)GetValue(ColorPickerVisibilityProperty);
		}
		set
		{
			SetValue(ColorPickerVisibilityProperty, value);
		}
	}

	private void OkButtonClick(object sender, RoutedEventArgs e)
	{
		base.DialogResult = true;
	}

	private static void UseDynamicCollisionColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		CloudColorPickerDialog cloudColorPickerDialog = (CloudColorPickerDialog)d;
		bool useDynamicCollisionColor = (bool)e.NewValue;
		cloudColorPickerDialog.ColorPickerVisibility = (useDynamicCollisionColor ? Visibility.Collapsed : Visibility.Visible);
	}
}
