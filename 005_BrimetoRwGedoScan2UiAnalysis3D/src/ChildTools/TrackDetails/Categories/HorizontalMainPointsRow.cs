using Brimeto.Rw.Core.Track.Metadata.ChainageData;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Categories
{
    class HorizontalMainPointsRow : MainPointsRowBase
    {
        public override TrackDetailsCategory Category => TrackDetailsCategory.HorizontalMainPoints;
        protected override string HeaderLocalizationKey => "TrackDetailsTool/HorizontalMainPoints";

        protected override TrackMainPointClass MainPointClass => TrackMainPointClass.Horizontal;
    }
}
