/*
 * Keeps at most one primary and one secondary PointCloud3DView and creates them on request with a
 * video memory budget from Library.BestVideoMemorySize; the secondary gets a tenth of it. Adding
 * or removing a view hooks or unhooks its resize event and re-establishes the loading order of
 * both views, by taking out each view's first point cloud model and adding it back. A resize of
 * one view asks the other views to refresh. The rendering wait resets every view's completion
 * flag, then polls every 40 ms until all views report completion and no view model is dirty, or
 * the timeout runs out. Lock guards the two instance fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Brimeto.Sde;

namespace Brimeto.Rw.Wpf.SdeViewer;

/// <summary>
/// Management of instances of <see cref="PointCloud3DView"/>.
/// </summary>
internal static class PointCloud3DViewManager
{
    private static readonly object Lock = new object();
    private static PointCloud3DView? _primaryInstance;
    private static PointCloud3DView? _secondaryInstance;

    private static IEnumerable<PointCloud3DView> Views
    {
        get
        {
            var item = _primaryInstance;
            if (item != null)
            {
                yield return item;
            }

            item = _secondaryInstance;
            if (item != null)
            {
                yield return item;
            }
        }
    }

    internal static PointCloud3DView GetPrimaryInstance()
    {
        lock (Lock)
        {
            // A disposed primary is replaced here, so callers always receive a view that has not
            // been disposed.
            if (_primaryInstance == null || _primaryInstance.IsDisposed)
            {
                _primaryInstance = new PointCloud3DView(Library.BestVideoMemorySize, 0);
            }

            return _primaryInstance;
        }
    }

    internal static PointCloud3DView GetNewPrimaryInstance()
    {
        lock (Lock)
        {
            // The previous instance is disposed before it is replaced, so anyone still holding the
            // old reference now has a disposed view.
            _primaryInstance?.Dispose();
            _primaryInstance = new PointCloud3DView(Library.BestVideoMemorySize, 0);
            return _primaryInstance;
        }
    }

    internal static PointCloud3DView GetNewSecondaryInstance()
    {
        lock (Lock)
        {
            _secondaryInstance?.Dispose();
            _secondaryInstance = new PointCloud3DView(Library.BestVideoMemorySize / 10, 1);
            return _secondaryInstance;
        }
    }

    internal static void AddView(PointCloud3DView view)
    {
        view.SizeChanged += ViewResized;
        UpdateRenderingOrder();
    }

    internal static void RemoveView(PointCloud3DView view)
    {
        if (view == null)
        {
            return;
        }

        view.SizeChanged -= ViewResized;
        UpdateRenderingOrder();
    }

    private static void UpdateRenderingOrder()
    {
        lock (Lock)
        {
            ReestablishLoadingOrder(_primaryInstance);
            ReestablishLoadingOrder(_secondaryInstance);
        }
    }

    internal static void ReestablishLoadingOrder(PointCloud3DView? view)
    {
        // Only the first model is taken out and put back; any further models stay where they are.
        var model = view?.ViewModel?.PointCloudModels.FirstOrDefault();
        if (model == null)
        {
            return;
        }

        view!.ViewModel!.Remove(model);
        view.ReestablishLoadingOrder();
        view.ViewModel!.Add(model);
    }

    private static void ViewResized(object sender, SizeChangedEventArgs e)
    {
        if (sender is not PointCloud3DView view)
        {
            return;
        }

        // The resized view itself is skipped and only the other views are flagged.
        foreach (var other in Views.Where(w => w != view))
        {
            other.RefreshView = true;
        }
    }

    internal static void RefreshViews()
    {
        lock (Lock)
        {
            foreach (var view in Views)
            {
                view.RefreshView = true;
            }
        }
    }

    internal static async Task<bool> WaitForAllRenderingThreadsAsync(int timeoutMilliseconds)
    {
        var sw = Stopwatch.StartNew();
        // Both passes share one stopwatch, so the timeout limits their total time. The first
        // result is discarded and only the second one counts; if the first pass uses up the whole
        // time, the second returns false without polling.
        await WaitForAllRenderingThreadsAsync(sw, timeoutMilliseconds).ConfigureAwait(false);

        // Now refresh all rendering contents and wait for everything to be ready
        RefreshViews();
        return await WaitForAllRenderingThreadsAsync(sw, timeoutMilliseconds).ConfigureAwait(false);
    }

    private static async Task<bool> WaitForAllRenderingThreadsAsync(Stopwatch sw, int timeoutMilliseconds)
    {
        ArgumentNullException.ThrowIfNull(sw, nameof(sw));
        lock (Lock)
        {
            foreach (var view in Views)
            {
                view.ResetIsRenderingCompleted();
            }
        }

        // A timeout of zero or less never enters the loop and returns false. With no views, All is
        // true and Any is false, so the method returns true after the first 40 ms delay.
        while (sw.ElapsedMilliseconds < timeoutMilliseconds)
        {
            await Task.Delay(40).ConfigureAwait(false);

            lock (Lock)
            {
                bool allCompleted = Views.All(s => s.IsRenderingCompleted);
                bool dirty = Views.Any(a => a.ViewModel?.IsDirty ?? false);
                if (allCompleted && !dirty)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
