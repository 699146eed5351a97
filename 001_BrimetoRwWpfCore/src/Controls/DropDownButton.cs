/*
 * Ties a ToggleButton's checked state to the open state of the ContextMenu held in DropDown, so
 * checking the button opens the menu beneath it and closing the menu unchecks it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Brimeto.Rw.Wpf.Core.Controls
{
    public class DropDownButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public DropDownButton()
        {
            // The path goes through DropDown, so swapping menus rebinds automatically, and
            // IsChecked binds two-way by default, which carries clicks back to IsOpen.
            var binding = new Binding("DropDown.IsOpen") { Source = this };
            SetBinding(IsCheckedProperty, binding);
        }

        public static readonly DependencyProperty DropDownProperty = DependencyProperty.Register("DropDown", typeof(ContextMenu),
            typeof(DropDownButton), new UIPropertyMetadata(DropDownChangedCallback));

        public ContextMenu DropDown
        {
            get => (ContextMenu)GetValue(DropDownProperty);
            set => SetValue(DropDownProperty, value);
        }

        private static void DropDownChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dropDownButton = (DropDownButton)d;
            if (!(e.NewValue is ContextMenu newValue) || dropDownButton == null)
                return;

            // Anchoring the menu to the button with Bottom placement opens it directly below.
            // StaysOpen false lets an outside click close it, which then unchecks the button
            // through the binding.
            newValue.PlacementTarget = dropDownButton;
            newValue.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

            newValue.StaysOpen = false;
        }

    }
}
