/*
 * Orders calibration tracks by ascending Length and can be used both as a typed and as an untyped
 * comparer.
 */
using System.Collections;
using System.Collections.Generic;
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks
{
    /// <summary>
    /// Default comparer for setting order for <see cref="CalibrationTrackViewModel"/> collections
    /// </summary>
    public sealed class CalibrationTrackComparer : IComparer<CalibrationTrackViewModel>, IComparer
    {
        #region Methods

        /// <inheritdoc/>
        public int Compare(CalibrationTrackViewModel? x, CalibrationTrackViewModel? y)
        {
            // A null on either side counts as equal to anything, so nulls are not sorted to one
            // end.
            if (x is null || y is null) return 0;
            return x.Length.CompareTo(y.Length);
        }

        /// <inheritdoc/>
        public int Compare(object? x, object? y)
        {
            // Objects that are not tracks throw InvalidCastException here.
            return Compare((CalibrationTrackViewModel?)x, (CalibrationTrackViewModel?)y);
        }
        #endregion Methods
    }
}
