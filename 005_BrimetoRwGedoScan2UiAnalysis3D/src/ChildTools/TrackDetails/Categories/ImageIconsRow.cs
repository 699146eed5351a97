/*
 * Places one marker for each camera image whose position projects onto the track. The marker sits
 * at the projected internal station on the row's Y and is labelled with the image file name
 * without its extension. The track and the image collections arrive separately through UpdateTrack
 * and UpdateImages. Those calls, and Show and Hide, rebuild all labels. Nothing is drawn until
 * both are set and the row is visible. The series Tag "ImageIconsRow" is the value the mouse-over
 * manipulator searches for.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.OxyPlotExtensions.Series;
using Brimeto.Rw.Wpf.Core.Localization;
using OxyPlot;
using OxyPlot.Annotations;
using System;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Categories
{
    class ImageIconsRow : TrackDetailsDisplayRowBase
    {
        public const double MarkerSize = 5;

        public override TrackDetailsCategory Category => TrackDetailsCategory.ImageIcons;
        protected override string HeaderLocalizationKey => "TrackDetailsTool/Images";

        public override OxyPlot.Series.Series Series => _labelSeries;
        private readonly OxyLabelSeries _labelSeries;

        private static readonly OxyColor ColorAutomatic = OxyColor.FromRgb(255, 139, 0);
        private static readonly OxyColor ColorManual = OxyColor.FromRgb(251, 173, 38);

        private BSplineTrack _track;
        private IImageCollection[] _imageCollections;

        /// <summary>
        /// False when no collections are set or every collection is empty.
        /// </summary>
        public bool HasImages => _imageCollections?.Any(a => a.ImagesCount > 0) == true;

        public PointAnnotation SelectedImageAnnotation { get; set; }

        public ImageIconsRow()
        {
            _labelSeries = new OxyLabelSeries(MarkerType.Square, OxyColors.DarkOrange, MarkerSize)
            {
                YAxisKey = "Y1",
                Selectable = true,
                SelectionMode = OxyPlot.SelectionMode.Single,
                Tag = "ImageIconsRow"
            };
        }

        public override void UpdateTrack(BSplineTrack track)
        {
            _track = track;
            Replot();
        }

        public void UpdateImages(IImageCollection[] imageCollections)
        {
            _imageCollections = imageCollections;
            Replot();
        }

        protected override void Replot()
        {
            var labels = _labelSeries.Labels;
            labels.Clear();

            var track = _track;
            var imageCollections = _imageCollections;

            if (track == null || imageCollections == null || !IsVisible)
            {
                return;
            }

            // Moves the selected-image annotation along with the row when the row's Y changes.
            if (SelectedImageAnnotation != null)
            {
                SelectedImageAnnotation.Y = Y;
            }

            // A single style instance serves every label. Its fill is set for each image just
            // before that image's label is created.
            var imageStyle = new OxyPlotMarkerStyle
            {
                MarkerType = MarkerType.Square,
                MarkerFill = OxyColors.DarkOrange,
                MarkerStroke = OxyColors.DarkOrange,
                EdgeRenderingMode = EdgeRenderingMode.Automatic,
                MarkerSize = MarkerSize,
                MarkerThickness = 0
            };

            // If any collection is a panorama collection, all markers become circles, including
            // those from other collections.
            if (imageCollections.Any(c => c.IsPanoramaCollection))
            {
                imageStyle.MarkerType = MarkerType.Circle;
            }

            foreach (var image in imageCollections.SelectMany(s => s.Images))
            {
                // Images whose camera position does not project onto the track get no marker.
                if (track.TryProject(true, image.CameraPosition, true, out var trackInfo))
                {
                    // Automatic images taken during movement get the orange colour; all others get
                    // the lighter manual colour.
                    imageStyle.MarkerFill = image.IsAutomaticImageDuringMovement ? ColorAutomatic : ColorManual;
                    var label = Path.GetFileNameWithoutExtension(image.ImageFile);
                    var labelPosition = new OxyLabel(trackInfo.InternalStation, Y, string.Empty, label, imageStyle);
                    labels.Add(labelPosition);
                }
            }
        }
    }
}
