/*
 * Defines a track-detection page that updates itself from a picking result and is told when the
 * primary track changes.
 */
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;

public interface ITrackDetectionPage
{
    Task UpdateAsync(PickingResultViewModel pickingResult);
    void NotifyPrimaryTrackHasChanged();
}
