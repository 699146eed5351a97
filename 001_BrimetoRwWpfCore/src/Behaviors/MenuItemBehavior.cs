/*
 * An attached boolean on MenuItem makes the item collapse itself when none of its MenuItem
 * children is Visible. Setting the property hooks Loaded, and the check runs on each Loaded event.
 * Later changes to the children's visibility take effect only at the next load.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.Wpf.Core.Behaviors;

public static class MenuItemBehavior
{
    public static readonly DependencyProperty HideIfAllChildrenInvisibleProperty =
        DependencyProperty.RegisterAttached("HideIfAllChildrenInvisible", typeof(bool),
            typeof(MenuItemBehavior),
            new PropertyMetadata(false, HideIfAllChildrenInvisibleChanged));

    /// <summary>
    /// A null menu item reads as false instead of throwing.
    /// </summary>
    public static bool GetHideIfAllChildrenInvisible(MenuItem? menuItem)
    {
        var value = menuItem?.GetValue(HideIfAllChildrenInvisibleProperty);
        return menuItem != null && (bool)value!;
    }

    public static void SetHideIfAllChildrenInvisible(MenuItem? menuItem, bool value)
    {
        menuItem?.SetValue(HideIfAllChildrenInvisibleProperty, value);
    }

    private static void HideIfAllChildrenInvisibleChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not MenuItem menuItem)
        {
            throw new System.NotSupportedException(d?.ToString());
        }

        if ((bool)e.NewValue)
        {
            menuItem.Loaded += HideIfAllChildrenInvisibleOnMenuItemLoaded;
        }
        else
        {
            menuItem.Loaded -= HideIfAllChildrenInvisibleOnMenuItemLoaded;
        }
    }

    private static void HideIfAllChildrenInvisibleOnMenuItemLoaded(object obj, RoutedEventArgs args)
    {
        var menuItem = (MenuItem)obj;
        // Only MenuItem children count, and separators and other item types are ignored. A menu
        // with no MenuItem children at all is therefore collapsed. Hidden and Collapsed both count
        // as not visible.
        var anyVisible = menuItem.Items.OfType<MenuItem>()
            .Any(a => a.Visibility == Visibility.Visible);

        // Example: with children that are Collapsed and Hidden, anyVisible is false and the item
        // collapses. With one Visible child, the item is shown.
        menuItem.Visibility = anyVisible ? Visibility.Visible : Visibility.Collapsed;
    }
}
