/*
 * Gets the pointer position relative to an element, clamped to its bounds so a drag outside it
 * maps to the nearest edge.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Brimeto.Rw.Wpf.Core.Windows.ColorPicker;

internal static class MouseEventArgsExtensions
{
    internal static Point GetPositionClamped(this MouseEventArgs e, FrameworkElement element)
    {
        var point = e.GetPosition(element);

        point.X = Math.Min(Math.Max(0, point.X), element.ActualWidth);
        point.Y = Math.Min(Math.Max(0, point.Y), element.ActualHeight);

        return point;
    }
}
