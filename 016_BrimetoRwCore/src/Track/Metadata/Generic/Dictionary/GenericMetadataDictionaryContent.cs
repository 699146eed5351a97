/*
 * Keys of the generic string dictionary.
 */
namespace Brimeto.Rw.Core.Track.Metadata.Generic.Dictionary
{
    /// <summary>
    /// Keys of the generic string dictionary
    /// </summary>
    public enum GenericMetadataDictionaryContent
    {
        RailHeightOffsetImport = 0,
    }
}
