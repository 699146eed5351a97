/*
 * Immutable progress report passed from background work to ProgressDialog, holding a message and a
 * percentage. Any negative percentage means progress is unknown: the message-only constructor uses
 * -1 to build such indeterminate reports, and the number-only constructor leaves the message null.
 */
namespace Brimeto.Rw.Wpf.Core.Windows.Progress;

/// <summary>
/// Immutable structure with progress information.
/// </summary>
public readonly struct ProgressInfo
{
    /// <summary>
    /// May be null; the number-only constructor and default(ProgressInfo), which is a determinate
    /// 0, both leave it so.
    /// </summary>
    public readonly string Message;

    /// <summary>
    /// The progress. It better be 0-100 if you know what's good for you.
    /// </summary>
    public readonly int Progress;
    
    /// <summary>
    /// Create an instance with no message for convenience.
    /// </summary>
    public ProgressInfo(int progress)
        : this(null, progress)
    {
    }
    
    /// <summary>
    /// Create an indeterminate instance for convenience. This instance can report indeterminate progress.
    /// </summary>
    /// <param name="message">Informative message.</param>
    public ProgressInfo(string message) 
        : this(message, -1)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressInfo"/> struct.
    /// </summary>
    /// <param name="message">Informative message.</param>
    /// <param name="progress">The progress, from 0 to 100.</param>
    public ProgressInfo(string message, int progress)
    {
        Message = message;
        Progress = progress;
    }
    
    /// <summary>
    /// Checks if the progress is indeterminate and thus the message should be prioritized.
    /// </summary>
    public bool IsIndeterminate 
        => Progress < 0;
    
    /// <summary>
    /// ToString for debug.
    /// </summary>
    public override string ToString()
        => $"{Progress,3}% {Message}";
}
