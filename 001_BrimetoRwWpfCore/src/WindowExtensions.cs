/*
 * Brings a window to the user even when it is hidden or minimized, by showing, restoring,
 * activating and focusing it.
 */
using System.Windows;
using System.Windows.Input;

namespace Brimeto.Rw.Wpf.Core;

public static class WindowExtensions
{
    /// <summary>
    /// tries its best to focus the window.
    /// </summary>
    public static void ForceActivateToFrontAndFocus(this Window window)
    {
        if (window == null)
            return;

        if (!window.IsVisible)
            window.Show();

        if (window.WindowState == WindowState.Minimized)
            window.WindowState = WindowState.Normal;

        window.Activate();
        // Turning Topmost on and off raises the window above others without leaving it pinned
        // there.
        window.Topmost = true;
        window.Topmost = false;
        window.Focus();

        Keyboard.Focus(window);
    }
}
