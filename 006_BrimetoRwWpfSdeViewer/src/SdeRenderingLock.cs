/*
 * Pauses rendering for one PointCloud3DViewModel while the instance lives. The constructor sets
 * IsRenderingLocked, and Dispose clears it synchronously on the given dispatcher, which marks the
 * model dirty so it draws again.
 */
using System;
using System.Windows.Threading;

namespace Brimeto.Rw.Wpf.SdeViewer;

/// <summary>
/// Prevent OpenGL rendering.
/// </summary>
/// <remarks>OpenGL rendering can interfere with video export.</remarks>
internal sealed class SdeRenderingLock : IDisposable
{
    private readonly PointCloud3DViewModel _model;
    private readonly Dispatcher _dispatcher;

    /// <summary>
    /// Prevent OpenGL rendering.
    /// </summary>
    /// <remarks>OpenGL rendering can interfere with video export.</remarks>
    public SdeRenderingLock(PointCloud3DViewModel model, Dispatcher dispatcher)
    {
        _model = model;
        _dispatcher = dispatcher;
        model.IsRenderingLocked = true;
    }

    public void Dispose()
    {
        _dispatcher.Invoke(() => _model.IsRenderingLocked = false);
    }
}
