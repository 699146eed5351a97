/*
 * Mutable click data whose properties handlers can read and overwrite.
 */
using OxyPlot;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D
{
    public class PointClickedEventArgs
    {
        public DataPoint ClickedPoint { get; set; }
        /// <summary>
        /// Starts false, so processing continues unless a handler sets it.
        /// </summary>
        public bool Stop { get; set; } = false;
    }
}
