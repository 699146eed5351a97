/*
 * Keeps an undo/redo history of cutting box states as a list plus a cursor. It stores copies and
 * returns copies, so callers never share a stored box. Add drops any redo states beyond the
 * cursor. Revert and Forward move the cursor and return a copy of the box it then points at, and
 * Reset empties the history.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CuttingTool;

public class BoxStateManager : ViewModelBase
{
    private readonly List<ResizableBox> _boxes = new();
    /// <summary>
    /// Count of active entries. The current box sits at _currentIndex - 1, so 0 means the history
    /// is empty.
    /// </summary>
    private int _currentIndex;

    /// <summary>
    /// Needs at least two active entries, because reverting from index 1 would leave no current
    /// box.
    /// </summary>
    public bool CanRevert => _currentIndex > 1;
    public bool CanForward => _currentIndex < _boxes.Count;

    public void Add(ResizableBox box)
    {
        if (box == null) return;

        if (_boxes.Count > 0)
        {
            // A box within 0.0001 of the current state is ignored as a duplicate. The test uses
            // the corner distance and the summed axis differences.
            if (CompareBoxes(_boxes[_currentIndex - 1], box))
                return;

            for (var i = _boxes.Count - 1; i >= _currentIndex; i--)
                _boxes.RemoveAt(i);
        }

        _boxes.Add(GetCopy(box));
        _currentIndex = _boxes.Count;

        OnPropertyChanged(nameof(CanForward));
        OnPropertyChanged(nameof(CanRevert));
    }

    public ResizableBox? Revert()
    {
        if (!CanRevert)
            return null;

        _currentIndex--;
        OnPropertyChanged(nameof(CanForward));
        OnPropertyChanged(nameof(CanRevert));

        return GetCopy(_boxes[_currentIndex - 1]);
    }

    public ResizableBox? Forward()
    {
        if (!CanForward)
            return null;

        _currentIndex++;
        OnPropertyChanged(nameof(CanForward));
        OnPropertyChanged(nameof(CanRevert));

        return GetCopy(_boxes[_currentIndex - 1]);
    }

    public void Reset()
    {
        _boxes.Clear();
        _currentIndex = 0;

        OnPropertyChanged(nameof(CanForward));
        OnPropertyChanged(nameof(CanRevert));
    }

    private bool CompareBoxes(ResizableBox? b1, ResizableBox? b2)
    {
        if (b1 == null && b2 != null) return false;
        if (b1 != null && b2 == null) return false;

        if (b1 == null)
            return true;

        var delta = new Vector3D(b1.LowerLeft, b2.LowerLeft).Length();
        if (delta > 0.0001)
            return false;

        delta = (b1.Axis1 - b2.Axis1).Length() + (b1.Axis2 - b2.Axis2).Length() + (b1.Axis3 - b2.Axis3).Length();
        if (delta > 0.0001)
            return false;

        return true;
    }

    private ResizableBox GetCopy(ResizableBox box)
    {
        return new ResizableBox(box.LowerLeft, box.Axis1, box.Axis2, box.Axis3,
            box.RelativeObjectSize);
    }
}
