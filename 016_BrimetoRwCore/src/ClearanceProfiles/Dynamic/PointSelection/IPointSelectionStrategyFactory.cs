/*
 * Supplies a point-selection strategy for each vertex index of a clearance profile.
 */
namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.PointSelection
{
    public interface IPointSelectionStrategyFactory
    {
        IPointSelectionStrategy Create(int index);
    }
}
