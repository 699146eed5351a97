/*
 * Shows the track's vertical-class main points as labels. Placement and plotting come from
 * MainPointsRowBase; this class only picks the class and the header key.
 */
using Brimeto.Rw.Core.Track.Metadata.ChainageData;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Categories
{
    class VerticalMainPointsRow : MainPointsRowBase
    {
        public override TrackDetailsCategory Category => TrackDetailsCategory.VerticalMainPoints;
        protected override string HeaderLocalizationKey => "TrackDetailsTool/VerticalMainPoints";

        protected override TrackMainPointClass MainPointClass => TrackMainPointClass.Vertical;
    }
}
