/*
 * Class of a main point (the byte values match the alignment library's MainpointClass).
 */
namespace Brimeto.Rw.Core.Track.Metadata.ChainageData
{
    /// <summary>
    /// Class of a main point (the byte values match the alignment library's MainpointClass)
    /// </summary>
    public enum TrackMainPointClass : byte
    {
        Horizontal = 1,
        Vertical = 2,
        Cant = 3,
        Left = 4,
        Right = 5,
        HORIZONTAL = Horizontal,
        VERTICAL = Vertical,
        CANT = Cant,
    }
}
