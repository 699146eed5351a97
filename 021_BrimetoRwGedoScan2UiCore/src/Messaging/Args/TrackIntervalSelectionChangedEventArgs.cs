/*
 * Carries the result of a track interval selection: either both ends, with their absolute distance
 * along the local station, or no selection at all when either end is missing. ToString renders
 * both forms in invariant culture for logging.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

/// <summary>
///     This EventArg provides information on a newly defined / empty interval selection in the
///     <see cref="TrackSelectionChangedMessage" />
/// </summary>
public sealed class TrackIntervalSelectionChangedEventArgs : EventArgs
{
    /// <param name="selectionStart">selection start , relative to track/section start</param>
    /// <param name="selectionEnd">selection end , relative to track/section start</param>
    public TrackIntervalSelectionChangedEventArgs(
        ITrackInfo? selectionStart,
        ITrackInfo? selectionEnd
    )
    {
        // One missing end is enough to treat the whole selection as cleared, so both ends become
        // null and the length takes the sentinel -1.
        if (selectionStart == null || selectionEnd == null)
        {
            SelectionStart = SelectionEnd = null;
            HasSelection = false;
            SelectionLength = -1;

            return;
        }

        SelectionStart = selectionStart;
        SelectionEnd = selectionEnd;
        HasSelection = true;
        // The order of the ends does not matter for the length; for example start 120.5 and end
        // 100.0 give 20.5.
        SelectionLength = Math.Abs(selectionEnd.LocalStation - selectionStart.LocalStation);

        if (SelectionLength < 0)
        {
            throw new ArgumentException("invalid selection: start > end");
        }
    }

    /// <summary>
    ///     selection start station. station is relative to track or section with respect to the local track information
    /// </summary>
    public ITrackInfo? SelectionStart { get; }

    /// <summary>
    ///     selection end station. station is relative to track or section with respect to the local track information
    /// </summary>
    public ITrackInfo? SelectionEnd { get; }

    public bool HasSelection { get; }
    public double SelectionLength { get; }

    public override string ToString()
    {
        if (!HasSelection)
        {
            return "no interval selected";
        }

        // Local stations are shown with three decimals and a dot separator whatever the user
        // culture is, while the global stations use their own ToString.
        return string.Format(
            CultureInfo.InvariantCulture,
            "Selection local[{0:F3}m : {1:F3}m] global[{2} : {3}]",
            SelectionStart!.LocalStation,
            SelectionEnd!.LocalStation,
            SelectionStart.GlobalStation,
            SelectionEnd.GlobalStation
        );
    }
}
