/*
 * Base for the main-point rows. It filters the track's main points by the subclass's
 * MainPointClass and puts the localized point type as text at each point's internal station on the
 * row's Y. Replot clears the labels first, so a hidden row or a row without a track leaves the
 * series empty.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.OxyPlotExtensions.Series;
using Brimeto.Rw.Wpf.Core.Localization;
using OxyPlot.Series;
using System;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Categories
{
    abstract class MainPointsRowBase : TrackDetailsDisplayRowBase
    {
        public override Series Series => _labelSeries;

        private readonly OxyLabelSeries _labelSeries;

        public BSplineTrack Track { get; private set; }

        protected abstract TrackMainPointClass MainPointClass { get; }

        protected MainPointsRowBase()
        {
            _labelSeries = new OxyLabelSeries
            {
                YAxisKey = "Y1"
            };
        }

        public override void UpdateTrack(BSplineTrack track)
        {
            Track = track;
            Replot();
        }

        protected override void Replot()
        {
            var labels = _labelSeries.Labels;
            labels.Clear();

            var track = Track;

            if (track == null || !IsVisible)
            {
                return;
            }

            foreach (var mainPoint in track.Metadata.MainPoints.Where(w => w.Class == MainPointClass))
            {
                // Main points whose local chainage cannot be evaluated on the track are left out.
                if (track.TryEvaluateAtLocalStation(mainPoint.LocalChainage, out var trackInfo))
                {
                    var posName = Localizer.Get(mainPoint.Type);
                    // Only the name text is given here; the second text is null and the marker
                    // style is the default value.
                    var labelPosition = new OxyLabel(trackInfo.InternalStation, Y, posName, null, default(OxyPlotMarkerStyle));
                    labels.Add(labelPosition);
                }
            }
        }
    }
}
