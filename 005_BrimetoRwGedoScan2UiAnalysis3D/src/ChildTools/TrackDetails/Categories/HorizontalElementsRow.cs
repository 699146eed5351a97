/*
 * Draws each horizontal track element as a labelled rectangle that spans its internal-station
 * range, centred on the row's Y. UpdateTrack stores the track and calls Replot. Replot also runs
 * on Show and Hide and rebuilds every rectangle from the track metadata. A hidden row or a row
 * without a track ends with no rectangles.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.OxyPlotExtensions.Series;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Categories
{
    class HorizontalElementsRow : TrackDetailsDisplayRowBase
    {
        public override TrackDetailsCategory Category => TrackDetailsCategory.HorizontalElements;
        protected override string HeaderLocalizationKey => "TrackDetailsTool/HorizontalElements";

        public override OxyPlot.Series.Series Series => _elementSeries;

        private readonly OxyRectangleSeries _elementSeries;

        public BSplineTrack Track { get; private set; }

        public HorizontalElementsRow()
        {
            _elementSeries = new OxyRectangleSeries
            {
                YAxisKey = "Y1",
                FillColor = BrimetoColors.ColorBrimetoYellowPale,
                Selectable = true,
                SelectionMode = OxyPlot.SelectionMode.Single
            };
        }

        public override void UpdateTrack(BSplineTrack track)
        {
            Track = track;
            Replot();
        }

        protected override void Replot()
        {
            var rectangles = _elementSeries.Rectangles;
            rectangles.Clear();

            var track = Track;

            if (track == null || !IsVisible)
            {
                return;
            }

            foreach (var element in track.Metadata.HorizontalElements)
            {
                if (TryCreateInternalStationRectangle(element, track, out var rec))
                {
                    rectangles.Add(rec);
                }
            }
        }

        /// <summary>
        /// If only one end of the element evaluates on the track, the other end is derived from the
        /// element length. For example, a start at internal station 100 with the end off the track
        /// and a length of 40 gives 100 to 140. Elements where neither end evaluates, or whose
        /// length is 0 or less, are skipped.
        /// </summary>
        private bool TryCreateInternalStationRectangle(HorizontalTrackElement element, BSplineTrack track, out OxyRectangle rec)
        {
            var isStart = track.TryEvaluateAtLocalStation(element.LocalStartChainage, out var startInfo);
            var isEnd = track.TryEvaluateAtLocalStation(element.LocalEndChainage, out var endInfo);

            if (!isStart && !isEnd)
            {
                rec = null;
                return false;
            }

            var length = element.Length;

            if (length <= 0)
            {
                rec = null;
                return false;
            }

            var startX = isStart ? startInfo.InternalStation : endInfo.InternalStation - length;
            var endX = isEnd ? endInfo.InternalStation : startInfo.InternalStation + length;

            // The bar is 0.75 high and centred on the row's Y, so rows one unit apart leave a gap
            // between them.
            var startY = Y - 0.375;
            var endY = Y + 0.375;

            var name = Localizer.Get(element.Type);

            rec = new OxyRectangle(startX, startY, endX, endY, name);

            return length > 0;
        }
    }
}
