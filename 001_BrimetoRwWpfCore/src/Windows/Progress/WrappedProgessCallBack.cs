/*
 * Maps a sub-task's 0-100 progress into a slice of an outer range before passing it on, as
 * Math.Round(offset + scale * progress). With offset 50 and scale 0.5, a sub-report of 40 becomes
 * 70. Only the number is forwarded; the message is not.
 */
using System;

namespace Brimeto.Rw.Wpf.Core.Windows.Progress;

/// <summary>
/// Used to track progress across mutiple task, or portions of task.
/// </summary>
public class WrappedProgessCallBack : IProgress<ProgressInfo>
{
    private readonly double _offset;
    private readonly double _scale;
    private readonly IProgress<ProgressInfo> _originalCallback;
    
    public WrappedProgessCallBack(double offset, double scale, IProgress<ProgressInfo> originalCallback)
    {
        _offset = offset;
        _scale = scale;
        _originalCallback = originalCallback;
    }

    /// <inheritdoc />
    public void Report(ProgressInfo value)
    {
        if (value.IsIndeterminate)
        {
            _originalCallback.Report(new ProgressInfo(value.Progress));
            return;
        }
        _originalCallback.Report(new ProgressInfo((int) Math.Round(_offset + _scale * value.Progress)));
    }
}
