/*
 * Shows the track's cant-class main points as labels. Placement and plotting come from
 * MainPointsRowBase; this class only picks the class and the header key.
 */
using Brimeto.Rw.Core.Track.Metadata.ChainageData;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Categories
{
    class CantMainPointsRow : MainPointsRowBase
    {
        public override TrackDetailsCategory Category => TrackDetailsCategory.CantMainPoints;
        protected override string HeaderLocalizationKey => "TrackDetailsTool/CantMainPoints";

        protected override TrackMainPointClass MainPointClass => TrackMainPointClass.Cant;
    }
}
