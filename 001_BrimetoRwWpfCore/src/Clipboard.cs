using System.Windows;

namespace Brimeto.Rw.Wpf.Core;

/// <summary>
///     Static class for controlling the system clipboard. Use this whenever copying information to the system
///     clipboard.
/// </summary>
public static class Clipboard
{
    /// <summary>
    ///     Sets Unicode text data onto the clipboard.
    /// </summary>
    public static void SetText(string data)
        => System.Windows.Clipboard.SetDataObject(data);
    
    /// <summary>
    ///     Clear the contents of the clipboard.
    /// </summary>
    public static void Clear()
        => System.Windows.Clipboard.Clear();
}
