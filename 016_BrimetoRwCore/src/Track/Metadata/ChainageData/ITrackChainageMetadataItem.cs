/*
 * Track metadata tied to one local chainage (main points, vertical intersection points).
 */
namespace Brimeto.Rw.Core.Track.Metadata.ChainageData
{
    public interface ITrackChainageMetadataItem
    {
        double LocalChainage { get; }
    }
}
