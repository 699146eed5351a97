/*
 * Holds the shared state of a track-details row: visibility, the vertical slot Y and the localized
 * header. Show and Hide change this state and then call the subclass's Replot, which reads
 * IsVisible and Y.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.Wpf.Core.Localization;
using OxyPlot;
using OxyPlot.Series;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Categories
{
    abstract class TrackDetailsDisplayRowBase : ITrackDetailsDisplayRow
    {
        public abstract TrackDetailsCategory Category { get; }
        public abstract Series Series { get; }
        protected abstract string HeaderLocalizationKey { get; }

        public abstract void UpdateTrack(BSplineTrack track);
        protected abstract void Replot();

        public string Header { get; private set; }
        public bool IsVisible { get; private set; }

        public int Y { get; private set; }

        public void Show(int y)
        {
            // A repeated Show at the same slot skips the redraw.
            if (IsVisible && Y == y)
            {
                return;
            }

            IsVisible = true;
            Y = y;

            Replot();
        }

        public void Hide()
        {
            IsVisible = false;
            // Replot implementations return early when the row is hidden, so this Y value is never
            // drawn.
            Y = int.MinValue;
            Replot();
        }

        public void OnCultureChanged()
        {
            // Header is set only here, so it stays null until this has been called once.
            Header = Localizer.Get(HeaderLocalizationKey);
        }
    }
}
