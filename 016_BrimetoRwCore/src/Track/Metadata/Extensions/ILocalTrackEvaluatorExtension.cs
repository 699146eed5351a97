/*
 * A step in the chain that refines the track info a local track evaluates (gauge extension, height
 * offsets): it takes the info computed so far and returns the refined one.
 */
namespace Brimeto.Rw.Core.Track.Metadata.Extensions
{
    public interface ILocalTrackEvaluatorExtension
    {
        ILocalTrackInfo Create(ILocalTrackInfo ti);
    }
}
